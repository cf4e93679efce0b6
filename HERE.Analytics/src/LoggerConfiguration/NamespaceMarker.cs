// Keeps the imported namespace valid; none of its types is called.
namespace HERE.Analytics.LoggerConfiguration { internal static class NamespaceMarker { } }
