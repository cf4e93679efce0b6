using System.Windows;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Date time selector for commutes.
    /// </summary>
    public interface ICommuteTimeSelector
    {
        /// <summary>
        /// Gets or sets the item template for the list.
        /// </summary>
        DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Gets or sets the size of the items.
        /// </summary>
        Size ItemSize { get; set; }

        /// <summary>
        /// Gets or sets the margin value for the items.
        /// </summary>
        Thickness ItemMargin { get; set; }

        /// <summary>
        /// Gets or sets the behaviour of the selected item.
        /// </summary>
        CommuteTimeSelector.ListSelection ItemListSelection { get; set; }

        /// <summary>
        /// Gets or sets whether the selector list is shown expanded.
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets the select item.
        /// </summary>
        string SelectedValue { get; set; }
    }
}
