// Namespaces that the part's files import where no type of them is called.
namespace HERE.Account.Common.Services { internal static class NamespaceMarker { } }
namespace HERE.Account.Core.Services { internal static class NamespaceMarker { } }
namespace HERE.Account.Phone.Infrastructure { internal static class NamespaceMarker { } }
