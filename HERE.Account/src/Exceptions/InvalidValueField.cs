namespace HERE.Account.Exceptions
{
    /// <summary>
    /// One field the server rejected: which field, and why.
    /// </summary>
    public class InvalidValueField
    {
        public enum FieldType
        {
            None,
            Unknown,
            FirstName,
            LastName,
            Email,
            Password,
            DateOfBirth
        }

        public enum ErrorType
        {
            None,
            ValueMissing,
            InvalidValue,
            ValueBlacklisted,
            ValueTooShort,
            DateIsInFuture,
            DayOfBirthUnderage,
            PasswordSameAsEmail,
            UserAlreadyExists
        }

        public FieldType Type { get; set; }

        public ErrorType Error { get; set; }
    }
}
