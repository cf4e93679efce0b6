/*
 * Request error categories, each pinned to an explicit number.
 */
namespace HERE.Account.Network
{
    enum RequestErrorCategory
    {
        InvalidValue = 400,
        AuthenticationError = 401,
        Conflict = 409,
        TermsReacceptanceRequired = 412
    }
}
