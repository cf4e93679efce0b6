/*
 * Settings page view contract. The caller fills each menu item's subtitle, with an icon Uri for
 * units and online, hides some items or disables one, and can open a go-online dialog. Each menu
 * item raises its own RoutedEventHandler click, eleven in all. Map options and clear history have
 * click events but no setter here.
 */
using System;
using System.Windows;
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface ISettingsPage : IPage
    {
        /// <summary>
        /// Exposes the page's scroll container to the caller.
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        void SetSpeedLimitItem(string subtitle);
        void SetVoiceItem(string subtitle);
        /// <summary>
        /// Units and online are the only items that take an icon Uri along with the subtitle.
        /// </summary>
        void SetUnitItem(string subtitle, Uri iconSource);
        void SetRouteSettingsItem(string subtitle);
        void SetGPSPowerSavingItem(string subtitle);
        void SetMyRouteItem(string subtitle);
        /// <summary>
        /// The My Route item is the only one that can be both hidden and disabled through this
        /// contract.
        /// </summary>
        void SetMyRouteItemVisibility(Visibility visibility);
        void SetMyRouteItemEnabled(bool isEnabled);
        void SetNavigationLicenseItem(string subtitle);
        void SetOnlineItem(string subtitle, Uri iconSource);
        void SetLocationItem(string subtitle);
        /// <summary>
        /// The action goes to the dialog; what it runs is decided by the caller.
        /// </summary>
        void ShowGoOnlineDialog(string message, Action action);
        void SetOnlineCheckBoxVisibility(Visibility visibility);
        void SetSpeedLimitItemVisibility(Visibility visibility);
        void SetRouteSettingsItemVisbility(Visibility visibility);
        event RoutedEventHandler SpeedLimitItemClick;
        event RoutedEventHandler VoiceItemClick;
        event RoutedEventHandler UnitsItemClick;
        event RoutedEventHandler RouteSettingsItemClick;
        event RoutedEventHandler MapOptionsItemClick;
        event RoutedEventHandler ClearHistoryItemClick;
        event RoutedEventHandler GPSPowerSavingItemClick;
        event RoutedEventHandler MyRouteItemClick;
        event RoutedEventHandler NavigationLicenseItemClick;
        event RoutedEventHandler OnlineItemClick;
        event RoutedEventHandler LocationItemClick;
    }
}
