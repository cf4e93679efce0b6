/*
 * Lets the user share a place by email, SMS or a social network link, using data handed over
 * through a ShareNavigationMessage. OnNavigatedTo copies URL, title and both message texts into
 * fields, and each share command later reads them. A command first subscribes a one-shot Navigated
 * handler, rewrites any Directions entry in the back stack to its bare page URI, then navigates
 * back. Once that navigation completes, the handler unsubscribes, logs the chosen medium and shows
 * the matching launcher task, so the task opens with this page already left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using CydeNo.OneWorld;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using CydeNo.Navigation;
using CydeNo.Services.Analytics;
using CydeNo.Services.Events;

namespace CydeNo.UIProcess
{
    /// <summary>
    ///     This page is delivering multiple media to share map, based on past tested approach of using native APIs
    ///     (thanks to
    ///     Prenav and BrowserNavigationService).
    /// </summary>
    public partial class SharePage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/SharePage.xaml";

        public const int ShareDefaultZoom = 16;

        /// <summary>
        /// Set only in OnNavigatedTo; it stays null if the page opens without a
        /// ShareNavigationMessage, and string concatenation then treats it as empty text.
        /// </summary>
        private string placeUrl;

        private string placeTitle;

        /// <summary>
        /// Prefix of the email and SMS bodies; alternativeShareMessage below is used only for the
        /// social network link.
        /// </summary>
        private string shareMessage = string.Empty;

        private string alternativeShareMessage = string.Empty;
        
        public SharePage()
        {
            this.InitializeComponent();

            LayoutRoot.DataContext = this;

            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        /// Each read builds a new GenericCommand; all state comes from the page fields, so
        /// instances are interchangeable.
        /// </summary>
        public ICommand ShareEmailCommand
        {
            get
            {
                
                return new GenericCommand(
                    () =>
                    {
                        // Declared first so the lambda can remove itself; the handler must run
                        // exactly once, after the back navigation below.
                        NavigatedEventHandler handler = null;
                        handler = (sender, args) => 
                        {
                            NavigationService.Navigated-= handler;
                            LogSharePageEvent("Email");

                            // The body is the message and URL on separate lines; the title goes to
                            // the subject instead.
                            EmailComposeTask task = new EmailComposeTask{Subject = placeTitle, Body = shareMessage + "\n" + placeUrl};
                            task.Show(); 
                        };
                        NavigationService.Navigated+= handler;

                        FilterDirectionsParameters();
                        // Back navigation is started last, after the handler is attached and the
                        // back stack adjusted, so the Navigated event it raises is caught.
                        Application.Current.GoBack();
                    });
            }
        }

        public ICommand ShareSMSCommand
        {
            get
            {
                return new GenericCommand(
                    () =>
                    {
                        NavigatedEventHandler handler = null;
                        handler = (sender, args) =>
                        {
                            NavigationService.Navigated -= handler;
                            LogSharePageEvent("SMS");

                            //SMS compose event
                            SmsComposeTask smsComposeTask = new SmsComposeTask { Body = shareMessage + "\n" + placeTitle + "\n" + placeUrl };
                            // SMS has no subject, so the title sits in the body: message "Meet
                            // here", title "Cafe" and URL u give the three lines "Meet here",
                            // "Cafe", u.
                            smsComposeTask.Show();
                        };
                        NavigationService.Navigated += handler;

                        FilterDirectionsParameters();
                        Application.Current.GoBack();
                    });
            }
        }

        public ICommand ShareSocialNetworkCommand
        {
            get
            {
                return new GenericCommand(
                    () =>
                    {
                        NavigatedEventHandler handler = null;
                        handler = (sender, args) =>
                        {
                            NavigationService.Navigated -= handler;
                            // LinkUri below is built with new Uri(placeUrl), which needs an
                            // absolute URI string; a null or relative placeUrl makes the
                            // constructor throw inside this handler.
                            LogSharePageEvent("SocialNetwork");

                            //SNS event
                            ShareLinkTask shareLink = new ShareLinkTask
                                                      {
                                                          Message = alternativeShareMessage,
                                                          Title = placeTitle,
                                                          LinkUri = new System.Uri(placeUrl),
                                                      };

                            shareLink.Show();
                        };

                        NavigationService.Navigated += handler;

                        //turn off directions parameter so that when user hit back button, the direction opens in describe mode
                        FilterDirectionsParameters();
                        Application.Current.GoBack();
                    });
            }
        }

        /// <summary>
        ///     Called when the page becomes the active page in a frame.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Any other message type leaves the fields as they were, so a previous share's values
            // or the initial defaults remain.
            if (!(NavigationMessage.Current is ShareNavigationMessage))
            {
                return;
            }

            var msg = NavigationMessage.Current as ShareNavigationMessage;
            this.placeUrl = msg.Url;
            this.placeTitle = msg.Title;
            this.shareMessage = msg.Message;
            this.alternativeShareMessage = msg.AlternativeMessage;
        }

        #region private methods

        private void LogSharePageEvent(string shareMedia)
        {
            // Without a current analytics service the share still proceeds; only logging is
            // skipped.
            if (AnalyticsService.Current == null)
            {
                return;
            }

            // The event carries the SharePlace activity plus the medium name passed by the calling
            // command: "Email", "SMS" or "SocialNetwork".
            var logData = new Dictionary<object, object>
                          {
                              { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.SharePlace },
                              { AnalyticsService.HACLogParameters.Media, shareMedia }
                          };

            AnalyticsService.Current.FireAnalyticsEvent(this, new AnalyticsEventArgs(logData));
        }

        private void FilterDirectionsParameters()
        {
            // Takes the first back-stack entry, in the order BackStack enumerates, whose original
            // URI contains "Direction", matched case-sensitively.
            var backEntry = NavigationService.BackStack.FirstOrDefault(e => e.Source.OriginalString.Contains("Direction"));
            if (backEntry == null)
            {
                return;
            }

            // Replacing Source drops the entry's query string, so going back reloads
            // DirectionsPage with no parameters.
            backEntry.Source = new System.Uri("/CydeNo;component/UIProcess/DirectionsPage.xaml", UriKind.RelativeOrAbsolute);
        }

        #endregion
    }
}
