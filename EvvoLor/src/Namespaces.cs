// Namespaces of the library that files import but that hold no type yet.
namespace EvvoLor.Db { internal static class NamespaceMarker { } }
namespace EvvoLor.DataObjects { internal static class NamespaceMarker { } }
namespace EvvoLor.Debug { internal static class NamespaceMarker { } }
namespace EvvoLor.Exceptions { internal static class NamespaceMarker { } }
namespace EvvoLor.Logging { internal static class NamespaceMarker { } }
namespace EvvoLor.Utility { internal static class NamespaceMarker { } }
