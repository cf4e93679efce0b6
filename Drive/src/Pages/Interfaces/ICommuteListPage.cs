namespace Drive.Pages.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Drive.FrameworkExtensions;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// Interface for CommuteListPage.
    /// </summary>
    public interface ICommuteListPage : IPage
    {
        /// <summary>
        /// Occurs when the Create Commute button is pressed.
        /// </summary>
        event RoutedEventHandler CreateCommuteButtonClick;

        /// <summary>
        /// Occurs when the pivot selection is changed.
        /// </summary>
        event EventHandler<PivotItem> PivotSelectionChanged;

        /// <summary>
        /// Sets up pivot items.
        /// </summary>
        List<PivotItem> PivotItems { set; }

        /// <summary>
        /// Setup all pivots
        /// </summary>
        /// <param name="items">The corresponding items.</param>
        void SetupAllCommuteItems(List<UIElement> items);

        /// <summary>
        /// Selects the specified pivot item on the Commute List page.
        /// </summary>
        /// <param name="pivotItem">The pivot item to select.</param>
        void SelectPivot(PivotItem pivotItem);
    }
}
