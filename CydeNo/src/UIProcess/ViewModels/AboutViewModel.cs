/*
 * Builds the text, link and commands shown on the about screen. The version string comes from
 * App.Version, with a trailing period appended when ChinaConfiguration.IsChinaVariant is set, and
 * the same flag hides the improvement button. Each command getter returns a new command on every
 * read. Each command navigates to a fixed page inside the CydeNo assembly.
 */
using CydeNo.Extensions;
using CydeNo.OneWorld;
using CydeNo.UIProcess.Commands;
using System;
using System.Windows;
using System.Windows.Input;


namespace CydeNo.UIProcess.ViewModels {
    #region AboutViewModel

    /// <summary> AboutViewModel. </summary>
    public class AboutViewModel : ViewModelBase {
        /// <summary> Gets version number as string. </summary>
        public string VersionInfo {
            get {
                // The flag only changes the string passed into the format template, so the
                // resource template itself controls how the version appears.
                return string.Format(i18n.AppResources.ABOUT_VERSION, App.Version + ((OneWorld.ChinaConfiguration.IsChinaVariant) ? "." : string.Empty));
            }
        }

        public string MapVersionInfo {
            get {
                // Reads the version through MapService.Current.MapControl every time, so it
                // reflects the map control that is current at binding time.
                return string.Format(i18n.LocalizedResourceStrings.MAP_DATA_VERSION_TEMPLATE, Services.MapService.Current.MapControl.MapVersion);
            }
        }

        public string SupportUrl {
            get {
                // Looks up the support address by resource key in the application's resource
                // dictionary and converts it with ToString.
                return Application.Current.Resources["AboutURL_NokiaSupport"].ToString();
            }
        }

        /// <summary> Gets navigate to website command. </summary>
        public ICommand WebsiteCommand {
            get {
                // A fresh NavigateWebsiteCommand is created on each read, with null passed to its
                // constructor.
                return new NavigateWebsiteCommand(null);
            }
        }

        /// <summary> Gets report place command.. </summary>
        public ICommand ReportPlaceCommand {
            get {
                return new OneWorld.GenericCommand(
                    () => {
                        // The URI is relative and component-qualified, so it resolves the page
                        // inside the CydeNo assembly.
                        Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/ReportPlacePage.xaml", UriKind.Relative));
                    }
                );
            }
        }

        public ICommand ImprovementCommand {
            get {
                return new OneWorld.GenericCommand(
                    () => {
                        Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/ImprovementProgramPage.xaml", UriKind.Relative));
                    }
                );
            }
        }

        public ICommand TermsCommand {
            get {
                return new OneWorld.GenericCommand(
                    () => {
                        Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/TermsPage.xaml", UriKind.Relative));
                    }
                );
            }
        }

        /// <summary> Gets the improvement button visibility. </summary>
        public Visibility ImprovementButtonVisibility {
            get {
                // The improvement entry is collapsed for the China variant, matching the variant
                // check used in VersionInfo.
                if (OneWorld.ChinaConfiguration.IsChinaVariant) {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary> Initialises the AboutViewModel class. </summary>
        public AboutViewModel() {
        }
    }

    #endregion AboutViewModel
}
