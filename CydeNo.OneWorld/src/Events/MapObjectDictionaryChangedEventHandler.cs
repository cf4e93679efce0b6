namespace CydeNo.OneWorld.Events
{
    using Nokia.CALTATO;
    using CydeNo.OneWorld;

    /// <summary>
    /// Represents a method that will handle the Map object dictionary change.
    /// </summary>
    /// <typeparam name="TKey">Type parameter that may be implemented only by <see cref="IMapObject"/>.</typeparam>
    /// <typeparam name="TValue">Type parameter that may be implemented only by <see cref="IMapUserObject"/>. </typeparam>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event data</param>
    internal delegate void MapObjectDictionaryChangedEventHandler<TKey, TValue>(object sender, MapObjectDictionaryChangedEventArgs<TKey, TValue> args)
        where TKey : CydeNo.OneWorld.IMapObject where TValue : IMapUserObject;
}
