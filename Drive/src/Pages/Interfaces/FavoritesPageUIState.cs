namespace Drive.Pages.Interfaces
{
    /// <summary>
    /// Defines the different User Interface states for the favorite page.
    /// Using this enumeration, one can decide which Ui elements for the favorite pages are visible and in which state they are.
    /// This enumeration helps to have a common policy where to decide in which state certain UI elements should be.
    /// </summary>
    public enum FavoritesPageUIState
    {
        /// <summary>
        /// Service is in the process of loading.
        /// </summary>
        LoadingService,

        /// <summary>
        /// Favorites are shown in the UI.
        /// </summary>
        FavoritesShown,

        /// <summary>
        /// Favorites are shown in the UI (the name the favorites presenter uses).
        /// </summary>
        Normal = FavoritesShown,

        /// <summary>
        /// There are no favorite destinations stored.
        /// </summary>
        NoFavorites,

        /// <summary>
        /// Data is being synced to the server.
        /// </summary>
        Sync,

        /// <summary>
        /// User is not signed in.
        /// </summary>
        SyncEmpty
    }
}
