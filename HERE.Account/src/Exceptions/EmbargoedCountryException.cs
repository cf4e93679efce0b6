namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when account functions are not offered in the user's country.
    /// </summary>
    public class EmbargoedCountryException : AccountException
    {
        public EmbargoedCountryException()
        { }

        public EmbargoedCountryException(string message)
            : base(message)
        { }
    }
}
