namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Controls;
    using Drive.FrameworkExtensions;
    using WPCommon;

    /// <summary>
    /// About page view. It raises a tap event for each link and leaves the response to the
    /// presenter. Version texts and the map version model are pushed in through setters. The
    /// improvement and credits entries can be hidden through their visibility setters. The go
    /// online dialog runs proceedAction only when the user confirms, which lets a link that needs a
    /// connection continue afterwards.
    /// </summary>
    public interface IAboutPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Occurs when support link is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> SupportTapped;
        /// <summary>
        /// Occurs when improvement link is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> ImprovementTapped;
        /// <summary>
        /// Occurs when credits link is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> CreditsTapped;
        /// <summary>
        /// Occurs when terms and privacy link is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> TermsAndPrivacyTapped;

        /// <summary>
        /// Sets version info text
        /// </summary>
        /// <param name="version">Version string</param>
        void SetVersionText(string version);
        /// <summary>
        /// Sets map version info text
        /// </summary>
        /// <param name="mapVersion">Map version string</param>
        void SetMapVersionText(string mapVersion);
        /// <summary>
        /// Sets ChinaMapVersionModel
        /// </summary>
        /// <param name="model">Model instance</param>
        void SetChinaMapVersionModel(ChinaMapVersionModel model);

        /// <summary>
        /// Displays go online dialog
        /// </summary>
        /// <param name="proceedAction">Proceed action</param>
        void ShowGoOnlineDialog(Action proceedAction);

        /// <summary>
        /// Sets visibiltiy of improvement item
        /// </summary>
        /// <param name="visiblity">New visibiltiy</param>
        void SetImprovementItemVisibility(Visibility visiblity);
        /// <summary>
        /// Sets visibiltiy of credits item
        /// </summary>
        /// <param name="visiblity">New visibiltiy</param>
        void SetCreditsItemVisibility(Visibility visiblity);
    }
}
