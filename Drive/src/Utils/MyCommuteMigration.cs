using System.IO.IsolatedStorage;

namespace Drive.Utils
{
    /// <summary>
    /// Tells at start-up whether the stored My Commute data still belongs to an account from before
    /// the HERE account, so that the saved account is cleared and auto-sync is switched off.
    /// </summary>
    public static class MyCommuteMigration
    {
        /// <summary>
        /// Settings key under which the app settings keep the saved account id.
        /// </summary>
        private const string SavedAccountIdKey = "noAAccountId";

        /// <summary>
        /// Returns true while the saved account id is set and is not a HERE account id.
        /// </summary>
        public static bool Migrate()
        {
            object accountId;
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue(SavedAccountIdKey, out accountId)
                && accountId is string id && id.Length > 0 && !id.StartsWith("HERE");
        }
    }
}
