namespace Drive.Model.Interfaces
{
    /// <summary>
    /// Defines the possible initialization states of The Drive app
    /// </summary>
    public enum AppInitializationState
    {
        /// <summary>
        /// Tha application is still initializing
        /// </summary>
        Initializing,

        /// <summary>
        /// Insufficient storage at the installation location 
        /// </summary>
        ErrorDiskFull,

        /// <summary>
        /// The application successfuly completed the initialization
        /// </summary>
        Initialized,
    }
}
