namespace EvvoLor
{
    /// <summary>
    /// None is zero, so a default-initialised status reads as not yet finished.
    /// </summary>
    public enum ScbeResponseStatus
    {
        None = 0,
        /// <summary>
        /// Every other value marks a finished request: Completed on success, otherwise Error,
        /// TimedOut or Aborted.
        /// </summary>
        Completed,
        Error,
        TimedOut,
        Aborted
    };
}
