// The program's namespaces that its files import but where no type of the program stands.
// A namespace exists for the compiler once a type stands in it; these markers keep the imports valid.
namespace Drive.Common.Trace { internal static class NamespaceMarker { } }
namespace Drive.Core { internal static class NamespaceMarker { } }
namespace Drive.Entities.Enums { internal static class NamespaceMarker { } }
namespace Drive.Entities.GuidanceAnalytics { internal static class NamespaceMarker { } }
namespace Drive.Entities.MyRoute { internal static class NamespaceMarker { } }
namespace Drive.Exceptions { internal static class NamespaceMarker { } }
namespace Drive.Extensions { internal static class NamespaceMarker { } }
namespace Drive.Filters { internal static class NamespaceMarker { } }
namespace Drive.Framework { internal static class NamespaceMarker { } }
namespace Drive.Managers { internal static class NamespaceMarker { } }
namespace Drive.MapsBackend { internal static class NamespaceMarker { } }
namespace Drive.Pages.Common { internal static class NamespaceMarker { } }
namespace Drive.Pages.Interfaces.MapOptions { internal static class NamespaceMarker { } }
namespace Drive.Pages.MapSearch { internal static class NamespaceMarker { } }
namespace Drive.Pages.Settings { internal static class NamespaceMarker { } }
namespace Drive.Presenters.Controls.Toolkit { internal static class NamespaceMarker { } }
namespace Drive.Resources { internal static class NamespaceMarker { } }
namespace Drive.Services.EventArguments { internal static class NamespaceMarker { } }
namespace Drive.Services.MessageBus { internal static class NamespaceMarker { } }
namespace Drive.Services.PositionProviders { internal static class NamespaceMarker { } }
namespace Drive.Services.Services { internal static class NamespaceMarker { } }
namespace Drive.UI { internal static class NamespaceMarker { } }
namespace Drive.Utils.Analytics { internal static class NamespaceMarker { } }
namespace Drive.Utils.Analytics.Events { internal static class NamespaceMarker { } }
namespace Drive.Utils.Logger { internal static class NamespaceMarker { } }
namespace HERE.Common.Location { internal static class NamespaceMarker { } }
namespace HERE.Account.Phone.AccountSelector { internal static class NamespaceMarker { } }
namespace Drive.Extensions.Base { internal static class NamespaceMarker { } }
namespace Drive.Pages.MapSearch.Interfaces { internal static class NamespaceMarker { } }
namespace Drive.UI.Controls { internal static class NamespaceMarker { } }
namespace Drive.MapsBackend.Interfaces { internal static class NamespaceMarker { } }
namespace Drive.Managers.Interfaces { internal static class NamespaceMarker { } }
namespace Drive.FrameworkExtensions.Wrappers { internal static class NamespaceMarker { } }
// A third-party theme library that two files import without using a type of it.
namespace JeffWilcox.PhoneThemeManager { internal static class NamespaceMarker { } }
namespace Drive.Providers { internal static class NamespaceMarker { } }
