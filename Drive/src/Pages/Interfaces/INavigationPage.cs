namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Drive.FrameworkExtensions;
    using static Drive.Model.ApplicationModel;

    /// <summary>
    /// Navigation page interface
    /// </summary>
    public interface INavigationPage : IPage
    {
        /// <summary>
        /// Occurs when page size is changed
        /// </summary>
        event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Occurs when stop navigation button is pressed
        /// </summary>
        event EventHandler<EventArgs> StopNavigationButtonClick;

        /// <summary>
        /// Raised when the button that stops My Route commute assistance is pressed. This is
        /// separate from stopping turn-by-turn guidance. Its visibility is set with
        /// ShowStopMyRouteAssistanceButton.
        /// </summary>
        event EventHandler<EventArgs> StopMyRouteAssistanceButtonClick;

        /// <summary>
        /// Occurs when click on search tile provoked
        /// </summary>
        event EventHandler<EventArgs> SearchTileClick;

        /// <summary>
        /// Occurs when click on my route tile provoked
        /// </summary>
        event EventHandler<EventArgs> MyRouteTileClick;

        /// <summary>
        /// Occurs when click on save location tile provoked
        /// </summary>
        event EventHandler<EventArgs> SaveLocationTileClick;
        
        /// <summary>
        /// Occurs when click on feedback tile provoked
        /// </summary>
        event EventHandler<EventArgs> FeedbackTileClick;

        /// <summary>
        /// Occurs when click on sign in tile provoked
        /// </summary>
        event EventHandler<EventArgs> SignInTileClick;

        /// <summary>
        /// Occurs when click on upgrade tile provoked
        /// </summary>
        event EventHandler<EventArgs> UpgradeTileClick;

        /// <summary>
        /// Raised when the menu tile for the parked car location is tapped.
        /// </summary>
        event EventHandler<EventArgs> MyCarLocationTileClick;

        /// <summary>
        /// Occurs when click on advertisement tile provoked
        /// </summary>
        event EventHandler<EventArgs> OutdoorAdsTileClick;

        /// <summary>
        /// Gets RichMap control.
        /// </summary>
        IRichMap RichMap { get; }

        /// <summary>
        /// Gets ManeuverPanel control.
        /// </summary>
        IManeuverPanel ManeuverPanel { get; }

        /// <summary>
        /// Gets AdvancedDashboard control.
        /// </summary>
        IAdvancedDashboard AdvancedDashboard { get; }

        /// <summary>
        /// Gets LocationBar control
        /// </summary>
        ILocationBar LocationBar { get; }

        /// <summary>
        /// Gets Dashboard control
        /// </summary>
        IDashboard Dashboard { get; }

        /// <summary>
        /// Gets Dashboard control
        /// </summary>
        IMyRouteDashboard MyRouteAssistanceDashboard { get; }

        /// <summary>
        /// Gets DrawerMenu control
        /// </summary>
        IDrawerMenu DrawerMenu { get; }

        /// <summary>
        /// Gets route planner control
        /// </summary>
        RoutePlannerPanel RoutePlannerPanel { get; }
        
        /// <summary>
        /// Gets the size of the render area.
        /// </summary>
        Size RenderSize { get; }

        /// <summary>
        /// Gets the My Route menu tile
        /// </summary>
        MenuTile MyRouteMenuTile { get; }

        /// <summary>
        /// Gets and sets the page visibility.
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// Sets a value indicating whether the feedback tile is enabled or not.
        /// </summary>
        bool IsFeedbackTileEnabled { set; }
        
        /// <summary>
        /// Sets a value indicating whether the user is signed in or not.
        /// </summary>
        bool IsSignedIn { set; }

        /// <summary>
        /// Sets a value indicating whether an upgrade is possible or not.
        /// </summary>
        bool IsUpgradePossible { set; }

        /// <summary>
        /// Sets a value indicating whether the device is online or not.
        /// </summary>
        bool IsOnline { set; }

        /// <summary>
        /// Shows the stop navigation dialog
        /// </summary>
        /// <param name="stopAction">The action to be executed when the dialog is confirmed.</param>
        void ShowStopGuidanceDialog(Action stopAction);

        /// <summary>
        /// Asks the user to confirm stopping My Route assistance. stopAction runs only after the
        /// user confirms, which matches the pattern of ShowStopGuidanceDialog.
        /// </summary>
        void ShowStopMyRouteAssistanceDialog(Action stopAction);

        /// <summary>
        /// Shows My Route calculator dialog
        /// </summary>
        /// <param name="destinationName">The destination name.</param>
        /// <param name="okAction">The action to execute when the confirmation button is pressed on the dialog.</param>
        void ShowMyRouteCalculateRouteDialog(string destinationName, Action okAction);

        /// <summary>
        /// Shows Go Online! dialog
        /// </summary>
        /// <param name="message">The message to display in the dialog.</param>
        /// <param name="confirmAction">The action taken when user clicked the Go Online button</param>
        void ShowGoOnlineDialog(string message, Action confirmAction);

        /// <summary>
        /// Shows "No connection!" dialog
        /// </summary>
        void ShowNoConnectionDialog();

        /// <summary>
        /// Shows stop navigation button
        /// </summary>
        /// <param name="visible">Bool value indicating if it should be visible or not.</param>
        void ShowStopNavigationButton(bool visible);

        /// <summary>
        /// Shows or hides the button that stops My Route assistance. It is separate from the stop
        /// navigation button, so either one can appear on its own depending on the active drive
        /// mode. Keep it in step with UpdateMenuTileGrid when the drive mode changes, so that the
        /// visible stop control always matches the activity that is actually running.
        /// </summary>
        void ShowStopMyRouteAssistanceButton(bool visible);

        /// <summary>
        /// Update My Route menu tile grid according to drive mode
        /// </summary>
        /// <param name="driveMode">Drive mode</param>
        void UpdateMenuTileGrid(DriveMode driveMode);

        /// <summary>
        /// Updates up the map control viewport according to the fullscreen state.
        /// </summary>
        /// <param name="isFullScreen">A value indicating whether the map is in full screen mode.</param>
        /// <param name="northUpTracking">A value indicating whether the map should be rotatable.</param>
        /// <param name="animationDuration">The animation duration for when rotatable state changes. If set to 0, no animation is applied.</param>
        void SetupMapViewport(bool isFullScreen, bool northUpTracking, double animationDuration = 0);
    }
}
