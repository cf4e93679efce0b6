// Namespaces that the part's files import where no type of them is called.
namespace HERE.Account.Common.Utils.Logging { internal static class NamespaceMarker { } }
namespace HERE.Common.Exceptions { internal static class NamespaceMarker { } }
