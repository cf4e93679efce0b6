/*
 * Produces analytics identifiers: a user ID kept in settings storage with the time it was
 * generated, and a fresh request ID on each call. GetUserId reuses the stored ID until it is
 * missing or more than 30 days old. Both IDs are built from random hex drawn from
 * RNGCryptoServiceProvider.
 */
namespace Drive.Utils
{
	using System;
	using System.Globalization;
	using System.Security.Cryptography;
	using Drive.Services.Interfaces;

	public class AnalyticsIdHelper
    {
        private const int RandomHexIdLength = 16;

        private const string RequestIdFormat = "rid{0}_{1}";
        private const string UserIdFormat = "uid{0}";

        private const string UserIdStorageKey = "-device.UserID_";
        private const string UserIdTimestapStorageKey = "-device.UserIDTimestamp_";

        private static readonly DateTime EpochStartDate = new DateTime(1970, 1, 1, 0, 0, 0);
        private static readonly ISettingsStorageService settingsStorage;

        static AnalyticsIdHelper()
        {
			settingsStorage = ApplicationContext.Services.Storage;
        }

		public static string GetUserId()
		{
			var userId = settingsStorage.GetValueOrDefault<string>(UserIdStorageKey, null);
			var lastUsed = settingsStorage.GetValueOrDefault<DateTime?>(UserIdTimestapStorageKey, null);

			// A missing ID or timestamp counts as a first run, so the new ID gets the "i" suffix.
			// Reusing an ID does not refresh its timestamp, so the 30 days run from when it was
			// generated.
			if (userId == null || lastUsed == null)
			{
				userId = GenerateUserId(true);
			}
			//In case it has been more than 30 days - generate new ID:
			else if ((DateTime.Now - lastUsed.Value).TotalDays > 30)
			{
				userId = GenerateUserId(false);
			}

			return userId;
		}

		public static void ResetUserId()
		{
			var userId = settingsStorage.GetValueOrDefault<string>(UserIdStorageKey, null);
			var isInstalled = userId != null;
			// Here the "i" suffix is added when an ID is already stored, and left off when none
			// exists.
			GenerateUserId(isInstalled);
		}

		public static string GetRequestId()
		{
			// The format is "rid", 16 hex digits, "_", then the milliseconds since 1970 UTC,
			// rounded to a whole number by the "#" format.
			return string.Format(CultureInfo.InvariantCulture, RequestIdFormat,
				GetRandomHexNumber(RandomHexIdLength),
				DateTime.UtcNow.Subtract(EpochStartDate).TotalMilliseconds.ToString("#"));
		}

       	private static string GenerateUserId(bool isNewUser)
		{
			var userId = string.Format(UserIdFormat, GetRandomHexNumber(RandomHexIdLength)) + (isNewUser ? "i" : string.Empty);
			settingsStorage.AddOrUpdateValue(UserIdStorageKey, userId);
			settingsStorage.AddOrUpdateValue(UserIdTimestapStorageKey, DateTime.Now);

			return userId;
		}

		private static string GetRandomHexNumber(int digits)
		{			
			// Each byte gives two hex digits, rounded up: 16 digits need 8 bytes, while 5 digits
			// take 3 bytes and the sixth uppercase digit is cut off.
			byte[] buffer = new byte[(digits + 1) / 2];
			new RNGCryptoServiceProvider().GetBytes(buffer);
			string result = string.Empty;
			foreach (byte b in buffer)
			{
				result += b.ToString("X2");
			}
			return result.Substring(0, digits);
		}
    }
}
