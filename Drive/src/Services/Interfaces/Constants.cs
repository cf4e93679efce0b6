namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Shared values of the services.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Importance levels of analytics events by kind; events below 1 are not sent.
        /// </summary>
        public static class ParamProperties
        {
            public const int NAVIGATION = 1;
            public const int OTHER = 1;
        }
    }
}
