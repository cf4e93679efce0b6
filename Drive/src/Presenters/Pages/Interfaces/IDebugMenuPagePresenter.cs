/*
 * Debug menu contract. It has eight read-write diagnostic flags and one-shot calls that dump
 * guidance route data, run SingInOut, delete the saved Mcc and delete all favorites. It also
 * navigates to five debug pages and takes orientation changes as OrientationChangedEventArgs.
 */
using Microsoft.Phone.Controls;

namespace Drive.Presenters.Pages.Interfaces
{
    /// <summary>
    /// Responsible of the debug menu page.
    /// </summary>
    public interface IDebugMenuPagePresenter
    {
        /// <summary>
        /// Each flag has both getter and setter, so a caller can show the current value and change
        /// it.
        /// </summary>
        bool RunBackgroundAgentContinuously { get; set; }
        bool ShowReroutingDebugInfo { get; set; }
        bool ShowReferencePositionIcon { get; set; }
        bool NMAALoggingEnabled { get; set; }
        bool MapMatcherLogging { get; set; }
        bool SimulateRemainingChargePercent { get; set; }
        bool PageCounterEnabled { get; set; }
        bool MyRouteForceBackupCatalogEnabled { get; set; }

        /// <summary>
        /// Parameterless actions with no return value.
        /// </summary>
        void DumpGuidanceRouteData();
        void NavigateToAssemblyInfoPage();
        void NavigateToDaylightInfoPage();
        void NavigateToGPSSimulatorPage();
        void SingInOut();
        void DeleteSavedMcc();
        void DeleteAllFavorites();

        void OnOrientationChanged(OrientationChangedEventArgs e);
        void NavigateToIsolatedStorageBrowserPage();
        void NavigateToDrawerMenuAnimationOptionsPage();
    }
}
