/*
 * Error codes of the Scbe store. No member has an explicit value, so each member's number is its
 * position, and NotInList is the zero default.
 */
namespace CydeNo.Services
{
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
        AccountConflict,
        // Errors of the sync library, passed on as they are.
        OK,
        LocalError,
        InvalidParameter,
        InvalidOperation,
        TypeOfItemIsNotSupported,
        ItemNotFound,
        DataStoreInconsistency,
        SynchronizationPending,
        AuthenticationNeeded,
        AuthenticationChallenge,
        Unauthorized,
        AccountUnavailable
    }
}
