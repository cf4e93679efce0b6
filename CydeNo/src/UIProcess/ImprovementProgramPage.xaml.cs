using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using CydeNo.DeviceAPI;
using CydeNo.Graphics;
using CydeNo.OneWorld;
using CydeNo.OneWorld.Construction;
using CydeNo.Popups;
using CydeNo.Search;
using CydeNo.UIProcess.Commands;
using CydeNo.Services.Analytics;
using CydeNo.i18n;
using System.Windows.Input;
using System.ComponentModel;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// A <see cref="PhoneApplicationPage"/> that lets the user join or leave the
    /// improvement program.
    /// </summary>
    public partial class ImprovementProgramPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/ImprovementProgramPage.xaml";

        /// <summary>
        /// Initializes a new instance of the <see cref="ImprovementProgramPage"/> class.
        /// </summary>
        public ImprovementProgramPage()
        {
            this.InitializeComponent();
            // The page is its own binding source for the texts, the link command and the feedback
            // switch.
            this.DataContext = this;
            // Layout direction follows the ScreenHelper setting, so right-to-left languages mirror
            // the page.
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        ///  Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string ShortText
        {
            get { return AppResources.wplegal_about_improvement_program_participation_header; }
        }

        public string Dialog
        {
            get { return AppResources.wplegal_about_improvement_program_dialog; }
        }

        public string Link
        {
            get { return AppResources.wplegal_about_improvement_program_more_info_link; }
        }

        public ICommand WebsiteCommand
        {
            // Every read of this property creates a new command instance.
            get { return new NavigateWebsiteCommand(null); }
        }
        
        public string LinkUrlString
        {
            get
            {
                return "http://www.maker.example/privacy/improvementprogram"; // Regardless of language, we use the English. XAML does not do localization.
            }
        }
        /// <summary>
        /// Nullable to match the two-way ToggleSwitch.IsChecked binding. Reads come straight from
        /// the analytics service.
        /// </summary>
        public bool? SendFeedback
        {
            get
            {
                return AnalyticsService.Current.AnalyticsEnabled;
            }

            set
            {
                // A null write is ignored, so the stored setting keeps its current value.
                if (value.HasValue)
                {
                    AnalyticsService.Current.AnalyticsEnabled = value.Value;
                }
            }
        }
    }
}
