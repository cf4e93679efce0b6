namespace Drive.Controls.Interfaces
{
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Phone.Controls;

    /// <summary>
    /// TrackBrowser control interface
    /// </summary>
    internal interface ITrackBrowser
    {
        /// <summary>
        /// Gets children
        /// </summary>
        UIElementCollection Children { get; }
        /// <summary>
        /// Gets the height
        /// </summary>
        double Height { get; }        
        /// <summary>
        /// Gets the actual height
        /// </summary>
        double ActualHeight { get; }
        /// <summary>
        /// Gets the actual width
        /// </summary>
        double ActualWidth { get; }

        /// <summary>
        /// Adds an element to the browser
        /// </summary>
        /// <param name="element">The element</param>
        /// <param name="name">The name of the element</param>
        void AddElement(UIElement element, string name);

        /// <summary>
        /// Resizes the items in the browser
        /// </summary>
        void ResizeItems();

        /// <summary>
        /// Reorientates all the items in the browser
        /// </summary>
        /// <param name="orientation">Target page orientation</param>
        void ReorientateItems(PageOrientation orientation);
    }
}
