namespace Drive.Factories.Interfaces
{
    using Nokia.CALTATO;

    /// <summary>
    /// Provides instances of all the NMA's classes needed
    /// </summary>
    public interface INmaaProvider
    {
        /// <summary>
        /// Creates an instance of a IRuntime implementation
        /// </summary>
        /// <returns>A IRuntime instance</returns>
        IRuntime CreateRuntime();

        /// <summary>
        /// Creates an instance of a IFinder implementation
        /// </summary>
        /// <returns>A IFinder instance</returns>
        IFinder CreateFinder();

        /// <summary>
        /// Creates an instance of an IReverseGeocodeRequest implementation
        /// </summary>
        /// <param name="type">The search type of this request</param>
        /// <param name="position">The coordinate to search</param>
        /// <returns>An IReverseGeocodeRequest instance</returns>
        IReverseGeocodeRequest CreateReverseGeocodeRequest(SearchType type, IGeoCoordinates position);

        /// <summary>
        /// Creates an instance of an IMapMatcherObserver implementation
        /// </summary>
        /// <returns>An IMapMatcherObserver instance</returns>
        IMapMatcherObserver CreateMapMatcherObserver();

        /// <summary>
        /// Returns a Guidance singleton
        /// </summary>
        /// <returns>An IGuidance implementation</returns>
        IGuidance GetGuidance();

        /// <summary>
        /// Creates an instance of IDriveSimulator implementation
        /// </summary>
        /// <returns>An IDriveSimulator implementation</returns>
        IDriveSimulator CreateDriveSimulator();

        /// <summary>
        /// Creates an instance of IVoiceList implementation
        /// </summary>
        /// <returns>An IVoiceList implementation</returns>
        IVoiceList CreateVoiceList();

        /// <summary>
        /// Gets the IMyRoute instance
        /// </summary>
        /// <returns>An IMyRoute implementation</returns>
        IMyRoute GetMyRoute();

        /// <summary>
        /// Creates a new instance of T
        /// </summary>
        /// <typeparam name="T">An NMAA's object</typeparam>
        /// <param name="args">Array of parameters</param>
        /// <returns>An instance of the specified type</returns>
        T Create<T>(object[] args)
            where T : class;
    }
}
