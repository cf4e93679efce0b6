using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Info;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Possible states for battery icon
    /// </summary>
    public enum BatteryIconStatus
    {
        /// <summary>
        /// Ordered from least to most charge.
        /// </summary>
        Critical,
        Low,
        Normal,
        Plenty,
        Full
    };

    /// <summary>
    /// Interface for BatteryIcon.
    /// </summary>
    public interface IBatteryIcon
    {
        /// <summary>
        /// Gets The control's visibility.
        /// </summary>
        Visibility Visibility { get; }

        /// <summary>
        /// Gets the image source
        /// </summary>
        ImageSource Source { get; }

        /// <summary>
        /// Gets the border width for the RemainingChargeBorder.
        /// </summary>
        double RemainingChargeBorderWidth { get; }

        /// <summary>
        /// Gets the backgroud color for the RemainingChargeBorder.
        /// </summary>
        SolidColorBrush RemainingChargeBorderBackground { get; }

        /// <summary>
        /// Gets or sets the remaining battery. 
        /// </summary>
        int RemainingChargePercent { get; set; }

        /// <summary>
        /// Gets or sets the internal status.
        /// </summary>
        BatteryIconStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating day mode is on or not.
        /// </summary>
        bool IsDayMode { get; set; }

        /// <summary>
        /// Gets or sets the power source information.
        /// </summary>
        PowerSource PowerSource { get; set; }

        /// <summary>
        /// Slide in the battery icon
        /// </summary>
        /// <param name="duration">Animation duration</param>
        void SlideIn(double duration);

        /// <summary>
        /// Slide out the battery icon
        /// </summary>
        /// <param name="duration">Animation duration</param>
        void SlideOut(double duration);
    }
}
