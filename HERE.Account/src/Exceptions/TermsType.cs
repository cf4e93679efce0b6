namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Which terms changed: the terms of service or the notices shown with them.
    /// </summary>
    public enum TermsType
    {
        Tos,
        Meta
    }
}
