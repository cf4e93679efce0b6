namespace CydeNo.Services
{
    /// <summary>
    /// Reasons a favourites or collections operation can fail.
    /// </summary>
    public enum ScbeError
    {
        NotInList,
        AlreadyInList,
        SyncLoginCancelled,
        SyncLoginFailed,
        SyncFailed,
        SyncTimeout,
        SyncAborted,
        InternalError,
        UnknownError,
        AccountConflict
    }
}
