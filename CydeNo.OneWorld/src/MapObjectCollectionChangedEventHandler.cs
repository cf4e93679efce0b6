namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the <c>MapObjectCollectionChanged</c>. 
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event data</param>
    public delegate void MapObjectCollectionChangedEventHandler(object sender, MapObjectCollectionChangedEventArgs args);
}
