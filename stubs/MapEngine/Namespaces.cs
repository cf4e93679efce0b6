// Stand-in for the vendor's native components: the namespaces that the program imports.
// A namespace exists for the compiler once a type stands in it; these markers keep the imports valid
// where no type of the namespace is called.
namespace Nokia.CALTATO { internal static class NamespaceMarker { } }
namespace Nokia.CALTATO.Events { internal static class NamespaceMarker { } }
namespace Nokia.CALTATO.WindowsPhone { internal static class NamespaceMarker { } }
namespace Nokia.Mapping.Analytics { internal static class NamespaceMarker { } }
namespace Nokia.SnGAPI { internal static class NamespaceMarker { } }
namespace Nokia.Traffic { internal static class NamespaceMarker { } }
namespace NokiaAnalyticsNative { internal static class NamespaceMarker { } }
namespace NokiaMobileBroadband { internal static class NamespaceMarker { } }
namespace NokiaRegistryUtils { internal static class NamespaceMarker { } }
namespace HereAccountPhoneNative { internal static class NamespaceMarker { } }
namespace SQLiteComponent { internal static class NamespaceMarker { } }
namespace ScbeLib { internal static class NamespaceMarker { } }
namespace Nokia.OneWorld { internal static class NamespaceMarker { } }
