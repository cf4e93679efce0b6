namespace HERE.Analytics
{
    /// <summary>
    /// Settings the app gives the analytics client.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// A placeholder host until the app sets its own.
        /// </summary>
        public Config()
        {
            Host = "https://analytics.example";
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
