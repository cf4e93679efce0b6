/*
 * Route options: a route type and allow flags for kinds of road, with EnableAll, saving and
 * restoring of defaults, and a HasChanges flag.
 */
using Nokia.CALTATO;

namespace Drive.Services.Interfaces
{
    public interface IRouteSettingsService
    {
        TRouteType RouteType { get; set; }

        bool AllowFerries { get; set; }

        bool AllowMotorways { get; set; }

        bool AllowRailFerries { get; set; }

        bool AllowTollRoads { get; set; }

        bool AllowTunnels { get; set; }

        bool AllowUnpavedRoads { get; set; }

        bool AllSettingsOn { get; }

        bool HasChanges { get; set; }

        void EnableAll();

        void SaveAsDefaults();

        void RestoreDefaults();
    }
}
