namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when the server rejects field values; holds one entry per rejected field.
    /// </summary>
    public class InvalidValueException : AccountException
    {
        public InvalidValueField[] InvalidValueFields { get; set; }
    }
}
