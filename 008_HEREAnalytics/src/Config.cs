namespace HERE.Analytics
{
    /// <summary>
    /// Settings the app gives the analytics client.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Placeholder host of the analytics backend; the app sets its own.
        /// </summary>
        public const string DefaultHost = "https://analytics.example";

        public Config()
        {
            Host = DefaultHost;
        }

        /// <summary>
        /// Address of the analytics backend that batches are posted to.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// No events are sent in the China variant.
        /// </summary>
        public bool IsChinaVariant { get; set; }
    }
}
