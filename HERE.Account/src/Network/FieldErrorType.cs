/*
 * Field validation error codes; every value is explicit, so the declaration order, which is not
 * numeric here, does not affect any member's value.
 */
namespace HERE.Account.Network
{
    enum FieldErrorType
    {
        MissingFieldValue = 400201,
        FieldValueCannotBeEmpty = 400202,
        FieldValueInvalid = 400203,
        ValueTooShort = 400206,
        ValueBlacklisted = 400205,
        ValueNotBoolean = 400207,
        EmailInvalid = 400240,
        InvalidDateOfBirth = 400210,
        DateOfBirthNotMeetingRequirements = 400211,
        DateOfBirthInFuture = 400212,
        DateOfBirthNotInRange = 400213,
        PasswordCannotEqualEmail = 400221,
        EmbargoedCountryCode = 400261,
        PasswordInvalid = 400220,
    }
}
