namespace CydeNo.OneWorld.Venue.Controls
{
    /// <summary>
    /// Describes venue loading state.
    /// </summary>
    public enum LoadingState
    {
        /// <summary>
        /// Loading.
        /// </summary>
        Loading,

        /// <summary>
        /// Ready.
        /// </summary>
        Ready
    }
}
