namespace HERE.Common
{
    /// <summary>
    /// Process-wide environment the app runs in, set once by the app or the account manager at start.
    /// </summary>
    public static class AppEnvironment
    {
        /// <summary>
        /// The backend environment the app talks to.
        /// </summary>
        public static EnvironmentType Type { get; set; }

        /// <summary>
        /// True under test runs: delays of <see cref="TaskHelper"/> then complete at once.
        /// </summary>
        public static bool IsTesting { get; set; }
    }
}
