// Namespaces that files of this part import and no type of the program declares.
// A namespace exists for the compiler once a type stands in it; these markers keep the imports valid.
namespace CydeNo.OneWorld.AugmentedReality.ARField { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Entities.Routing { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Entities.Search { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Extended { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.ImageService.DataProvider { internal static class NamespaceMarker { } }
namespace OneWorld.Lib.MapExtensions { internal static class NamespaceMarker { } }
namespace OneWorld.Lib.PalApi.Common { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.MapsControlSource.Telemetry { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.MapsControlSource.Utils { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Objects.Routing { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Pages.Controls { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.TileService { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Transit { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Venue.Controls.Base { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Venue.Models { internal static class NamespaceMarker { } }
namespace CydeNo.OneWorld.Venue.Service.EventArg { internal static class NamespaceMarker { } }
namespace CydeNo.Services.Helpers { internal static class NamespaceMarker { } }
namespace Nokia.OneWorld { internal static class NamespaceMarker { } }
namespace Nokia.OneWorld.Extensions { internal static class NamespaceMarker { } }
