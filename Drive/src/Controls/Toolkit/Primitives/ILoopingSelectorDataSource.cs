namespace Drive.Controls.Toolkit.Primitives
{
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// Interface for a supported data source for a looping selector. 
    /// </summary>
    public interface ILoopingSelectorDataSource
    {
        /// <summary>
        /// Gets or sets the SelectedItem property.
        /// </summary>
        object SelectedItem { get; set; }

        /// <summary>
        /// Retrieves the object to the right of the object.
        /// </summary>
        /// <param name="relativeTo">The object whose next object to retrieve.</param>
        /// <returns>The object to the right of, or after, the relativeTo object.</returns>
        object GetNext(object relativeTo);

        /// <summary>
        /// Retrieves the object to the left of the object.
        /// </summary>
        /// <param name="relativeTo">The object whose previous object to retrieve.</param>
        /// <returns>The object to the left of, or before, the relativeTo object.</returns>
        object GetPrevious(object relativeTo);

        /// <summary>
        /// Occurs when the selection has changed.
        /// </summary>
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}
