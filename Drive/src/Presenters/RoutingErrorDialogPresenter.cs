/*
 * Builds and shows the modal dialogs the routing flow raises when a route cannot be calculated or
 * when navigation must be confirmed. Each method fills a Dialog's message and button texts from
 * StringResources and then calls Show on the given parent page. Caller-supplied actions are wired
 * into the dialog's CloseCallback, which maps the close reason (first button, second button, or
 * anything else) to the action to run. Two confirmation dialogs carry fixed names and are skipped
 * when the page's dialog container already holds an element with that name. The partial-coverage
 * and license dialogs also consult app settings or feature switches to decide whether to show at
 * all and what content to append.
 */
namespace Drive.Presenters
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Color = System.Windows.Media.Color;
    using Drive.Common.Assets.i18n;
    using Drive.FrameworkExtensions;
    using Drive.Presenters.CommonActions;
    using Drive.Utils;
    using Encoding = System.Text.Encoding;
    using UriBuilder = System.UriBuilder;

    public static class RoutingErrorDialogPresenter
    {
        #region show RouteSettings error dialog

        /// <summary>
        /// Shown when route settings block calculation; the caller supplies what enabling all
        /// options, opening route settings and going back each mean.
        /// </summary>
        public static void ShowRouteSettingsErrorDialog(Action enableAllAction, Action routeSettings, Action backAction, IDialogPage parentPage)
        {
            var dlg = new Dialog
            {
                Message = StringResources.wp7_drive_route_cal_route_settings_dis_err,
                FirstButtonText = StringResources.wp7_drive_enable_all_btn,
                SecondButtonText = StringResources.wp7_drive_route_settings_hdr, 
                ButtonsLayout = ButtonLayout.Vertical,
                CloseCallback = closeReason =>
                    {
                        // Each close reason leads to exactly one of the three actions: first
                        // button enables all, second button opens route settings, and any other
                        // reason (such as closing without a button) falls through to backAction.
                        switch (closeReason)
                        {
                            case CloseReason.FirstButton:
                                enableAllAction.Invoke();
                                break;

                            case CloseReason.SecondButton:
                                routeSettings.Invoke();
                                break;

                            default:
                                backAction.Invoke();
                                break;
                        }
                    }
            };
            
            dlg.Show(parentPage);
        }

        #endregion

        #region show InvalidStartPoint dialog

        public static void ShowInvalidStartPointDialog(Action action, IDialogPage parentPage)
        {
            var dlg = new Dialog
            {
                Message = StringResources.wp7_drive_route_cal_start_not_reachable_err,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                CloseCallback = closeReason => action.Invoke()
            };
            dlg.Show(parentPage);
        }

        #endregion

        #region show Stop Current Navigation dialog

        public static void ShowStopCurrentNavigationDialog(Action okAction, IDialogPage parentPage)
        {
            var dlg = new Dialog
                      {
                          Name = "stopCurrentNavigationDialog",
                          Message = StringResources.wp7_drive_dlg_DoYouWantToStop,
                          FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                          SecondButtonText = StringResources.wp7_drive_no_btn_short,
                          CloseCallback = closeReason =>
                                          {
                                              // Only the first (yes) button runs okAction; the no
                                              // button or any other close leaves navigation
                                              // untouched.
                                              if (closeReason == CloseReason.FirstButton)
                                              {
                                                  okAction.Invoke();
                                              }
                                          }
                      };
            // The dialog is built first so its Name can be used for the lookup; if an element with
            // that name is already in the container, this new dialog is simply dropped and its
            // okAction is never attached to anything.
            var dialogNotExists = parentPage.DialogContainer.FindName(dlg.Name) == null;
            if (dialogNotExists)
            {
                dlg.Show(parentPage);
            }
        }

        #endregion
        
        #region show Stop Current MyRouteAssistanceDialog dialog

        public static void ShowStopCurrentMyRouteAssistanceDialog(Action okAction, IDialogPage parentPage)
        {
            var dlg = new Dialog
                      {
                          Name = "stopCurrentMyRouteAssistanceDialog",
                          Message = StringResources.wp7_drive_MyCommute_dlg_Exit,
                          FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                          SecondButtonText = StringResources.wp7_drive_no_btn_short,
                          CloseCallback = closeReason =>
                                          {
                                              if (closeReason == CloseReason.FirstButton)
                                              {
                                                  okAction.Invoke();
                                              }
                                          }
                      };
            // Same duplicate guard as the stop-navigation dialog, using this dialog's own name.
            var dialogNotExists = parentPage.DialogContainer.FindName(dlg.Name) == null;
            if (dialogNotExists)
            {
                dlg.Show(parentPage);
            }
        }

        #endregion

        #region show Route calculation failed

        public static void ShowRouteCalculationFailedDialog(IDialogPage parentPage)
        {
            // No CloseCallback is set, so closing this dialog runs nothing on the caller's side.
            var dlg = new Dialog
            {
                Message = StringResources.wp7_drive_route_cal_no_route_err,
                FirstButtonText = StringResources.wp7_drive_refine_destination_btn,
            };

            dlg.Show(parentPage);
        }

        #endregion

        #region show Generic Routing Failure dialog

        public static void ShowGenericRoutingFailureDialog(IDialogPage parentPage)
        {
            // Uses the same message as the route-calculation-failed dialog but with a plain OK
            // button, and also runs no callback on close.
            var dlg = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_ok_btn,
                Message = StringResources.wp7_drive_route_cal_no_route_err,
            };
            dlg.Show(parentPage);
        }

        #endregion

        #region show Invalid Destination dialog

        public static void ShowInvalidDestinationDialog(Action action, IDialogPage parentPage)
        {
            var dlg = new Dialog
                      {
                          Message = StringResources.wp7_drive_route_cal_not_reachable_err,
                          FirstButtonText = StringResources.wp7_drive_refine_destination_btn,
                          CloseCallback = closeReason => action.Invoke()
                      };
            dlg.Show(parentPage);
        }

        #endregion

        #region show Go Online dialog

        public static void ShowGoOnlineDialog(Action okAction, Action cancelAction, IDialogPage parentPage)
        {
            var message = StringResources.wp7_drive_route_cal_offline_try_online_err;
            // Delegates to the shared go-online helper with the offline routing message and the
            // caller's ok and cancel actions.
            CommonDialogHelper.ShowGoOnlineDialog(message, okAction, parentPage, false, cancelAction, StringResources.wp_drive_button_1, string.Empty);
        }

        #endregion

        #region show CountryNotNavigable dialog

        public static void ShowCountryNotNavigableDialog(Action action, IDialogPage parentPage)
        {
            var dlg = new Dialog
                        {
                            Message = StringResources.wp_drive_error_licence_title_2,
                            Description = StringResources.wp_drive_licence_error_3,
                            FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                            FullScreen = true,
                            CloseCallback = closeReason => action.Invoke()
                        };

            dlg.Show(parentPage);
        }

        #endregion

        #region show CountryPartiallyNavigable dialog

        public static void ShowCountryPartiallyNavigableDialog(Action action, Action cancelAction, IDialogPage parentPage)
        {
            var settings = ApplicationContext.Services.AppSettings;
            // Once the user has ticked the checkbox below, the setting is true and action runs at
            // once with no dialog shown.
            if (!settings.AllowPartiallyNavigationAlways)
            {
                var dialog = new Dialog
                     {
                         Description = StringResources.WP_Drive_Error_BetaCountries.ReplaceBreakTags(),
                         FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                         FullScreen = true,
                         CloseCallback = closeReason => (closeReason == CloseReason.FirstButton ? action : cancelAction).Invoke()
                     };

                var checkBox = new CheckBox
                    {
                        Content = StringResources.WP_Drive_Error_Checkbox_Dont_warn_me_again,
                        Foreground = AppResources.Get<SolidColorBrush>("UI_Application_Foreground_Brush"),
                        FontFamily = AppResources.Get<FontFamily>("UI_Application_FontFamily"),
                        FontSize = AppResources.Get<double>("PhoneFontSizeMediumLarge"),
                        Margin = new Thickness(-12, 0, -12, 0)
                    };
                // IsChecked is nullable and null counts as unchecked. The setting is written on
                // each click rather than on close, so ticking the box and then cancelling still
                // suppresses future dialogs.
                checkBox.Click += (sender, e) => settings.AllowPartiallyNavigationAlways = checkBox.IsChecked.HasValue && checkBox.IsChecked.Value;
                dialog.AppendUIElement(checkBox);

                dialog.Show(parentPage);
            }
            else
            {
                action.Invoke();
            }
        }

        #endregion

        #region show License Error dialog

        public static void ShowLicenseErrorDialog(Action action, IDialogPage parentPage)
        {           
            // When the DisableShowRouteButton feature is on, null is passed as the first button
            // text instead of the show-route label.
            var show = !FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.DisableShowRouteButton)
                ? StringResources.wp_drive_button_SHOWROUTE
                : null;

            var dlg = new Dialog
            {
                Message = StringResources.wp_drive_error_licence_title_2,
                FirstButtonText = show,
                CanConsumeBackButtonEvent = false,
                CloseCallback = closeReason =>
                {
                    action.Invoke();
                }
            };

            // With the upgrade feature on, the description is assembled in order as text, a
            // hyperlink and text, each separated by a newline; otherwise only the first text is
            // set as the plain Description.
            if (FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade))
            {
                var upgradeText = StringResources.wp_drive_licence_upgrade;


                var hb = new HyperlinkButton
                             {
                                 TargetName="_blank",
                                 Style = AppResources.Get<Style>("HyperlinkButtonTextWrap"),
                                 HorizontalContentAlignment = HorizontalAlignment.Left,
                                 Margin = new Thickness(-12, 0, -12, 0),
                                 Content = upgradeText
                             };

                // Clicking the link opens the in-app purchase page.
                hb.Click += (s, e) => CommonActions.OpenInAppPurchasingAction.OpenInAppPurchasePage();

                dlg.AppendText(StringResources.wp_drive_RoutePreview_error_9 + "\n");
                dlg.AppendUIElement(hb);
                dlg.AppendText("\n" + StringResources.wp_drive_RoutePreview_error_9_1);
            }
            else
            {
                dlg.Description = StringResources.wp_drive_RoutePreview_error_9;
            }
            

            dlg.Show(parentPage);
        }

        #endregion
        
        #region show CheckConnection dialog

        public static void ShowCheckConnectionDialog(Action action, IDialogPage parentPage)
        {
            var dlg = new Dialog
            {
                Message = StringResources.wp7_drive_route_calculation_online_con_needed_dlg,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                CloseCallback = closeReason => action.Invoke()
            };

            dlg.Show(parentPage);
        }

        #endregion
        
        #region show No Voice dialog

        /// <summary>
        /// Unlike the other dialogs, the caller receives the raw CloseReason so it can tell the yes
        /// button apart from the later button.
        /// </summary>
        public static void ShowNoVoiceDialog(Action<CloseReason> closeCallback, IDialogPage parentPage)
        {
            var dlg = new Dialog
            {
                Message = StringResources.wp7_drive_bo_voice_err,
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_voice_later_btn,
                CloseCallback = closeCallback
            };

            dlg.Show(parentPage);
        }

        #endregion
    }
}
