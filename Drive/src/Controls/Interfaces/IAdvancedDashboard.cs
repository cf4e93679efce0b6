using System;
using Microsoft.Phone.Controls;
using Drive.Entities;
using Drive.Presenters.Controls.Interfaces;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for the advanced dashboard.
    /// </summary>
    public interface IAdvancedDashboard
    {
        /// <summary>
        /// Raised when the background is tapped.
        /// </summary>
        event EventHandler OnBackgroundTap;

        /// <summary>
        /// Raised when the counter reset button is clicked.
        /// </summary>
        event EventHandler OnCounterResetButtonClick;

        /// <summary>
        /// Raised when an item is selected.
        /// </summary>
        event EventHandler ItemSelected;

        /// <summary>
        /// Gets or sets the elapsed distance.
        /// </summary>
        GenericMeasure ElapsedDistance { set; }

        /// <summary>
        /// Gets or sets the distance to the destination.
        /// </summary>
        GenericMeasure DistanceToDestination { set; }

        /// <summary>
        /// Gets or sets the time to the destination.
        /// </summary>
        GenericMeasure TimeToDestination { set; }

        /// <summary>
        /// Gets or sets the time of arrival.
        /// </summary>
        GenericMeasure TimeOfArrival { set; }

        /// <summary>
        /// Gets or sets the current page orientation.
        /// </summary>
        PageOrientation Orientation { set; }

        /// <summary>
        /// Closes the dashboard.
        /// </summary>
        void Close();

        /// <summary>
        /// Checks if the dashboard is open.
        /// </summary>
        /// <returns>True if open, false otherwise.</returns>
        bool IsOpen();

        /// <summary>
        /// Sets the dashboard mode and the measure type.
        /// </summary>
        /// <param name="mode">Dashboard mode.</param>
        /// <param name="measureType">Measure type.</param>
        void SetMode(AdvanceDashboardModes mode, DashboardMeasureTypes measureType);

        /// <summary>
        /// Enables or disables the reset button.
        /// </summary>
        /// <param name="enabled">True for enabled.</param>
        void SetResetButtonEnabled(bool enabled);

        /// <summary>
        /// Shows the dashboard.
        /// </summary>
        void Show();
    }
}
