/*
 * Terms and privacy view contract: click events for notices, privacy and terms, a scroll container
 * and a go-online dialog that takes the proceed action.
 */
using System;
using System.Windows;
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface ITermsAndPrivacyPage : IPage
    {
        event RoutedEventHandler NoticesClick;
        event RoutedEventHandler PrivacyClick;
        event RoutedEventHandler TermsClick;
        ScrollableContainer PageScrollableContainer { get; }
        void ShowGoOnlineDialog(Action proceedAction);
    }
}
