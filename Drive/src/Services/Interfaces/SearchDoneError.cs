/*
 * Search outcome codes; 0 means no error, and the other codes tell a connection failure apart from
 * a user cancellation.
 */
namespace Drive.Services.Interfaces
{
    public enum SearchDoneError
    {
        NoError = 0,
        ConnectionError = 1,
        UserCancelled = 2
    }
}
