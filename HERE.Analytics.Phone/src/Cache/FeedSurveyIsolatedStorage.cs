using System;
using System.IO.IsolatedStorage;

namespace HERE.Analytics.Phone.Cache
{
    /// <summary>
    /// Stores and retrieves the feedback from the isolated storage.
    /// </summary>
    internal class FeedSurveyIsolatedStorage
    {
        /// <summary>
        /// The last time that the feedback was sent.
        /// </summary>
        private const string CIsSentKey = "LastSent";

        /// <summary>
        /// The score from the slider
        /// </summary>
        private const string CIsScoreKey = "Score";

        /// <summary>
        /// The string written in the feedback box
        /// </summary>
        private const string CIsFeedbackKey = "Feedback";

        /// <summary>
        /// Whether the opt in to the Nokia Improvement Program was selected
        /// </summary>
        private const string CIsOptInKey = "OptIn";

        /// <summary>
        /// The string written in the email adress box
        /// </summary>
        private const string CIsEmailKey = "Email";

        /// <summary>
        /// Shared application settings. Every instance writes to the same store, separated only by
        /// the Context prefix.
        /// </summary>
        private IsolatedStorageSettings isolatedStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedSurveyIsolatedStorage"/> class.
        /// </summary>
        public FeedSurveyIsolatedStorage()
        {
            // Any failure here is swallowed and leaves the store unset.
            try
            {
                this.isolatedStore = IsolatedStorageSettings.ApplicationSettings;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Must be set before any property is used. Keys are Context plus a suffix, for example
        /// "p1:2.0Score".
        /// </summary>
        public String Context { get; set; }

        /// <summary>
        /// Gets or sets the score from the slider.
        /// </summary>
        /// <remarks>Values: -1 is not set, 0 to 10 NPS scores</remarks>
        public double Score
        {
            // Returns -1.0 when no score was ever stored for this context.
            get
            {
                string key = this.Context + CIsScoreKey;
                return this.GetValueOrDefault(key, -1.0);
            }

            // Every setter saves at once, so each property change is written separately.
            set
            {
                string key = this.Context + CIsScoreKey;
                this.AddOrUpdateValue(key, value);
                this.Save();
            }
        }

        /// <summary>
        /// Gets or sets the string from the feedback textbox.
        /// </summary>
        public string Feedback
        {
            get
            {
                string key = this.Context + CIsFeedbackKey;
                return this.GetValueOrDefault<string>(key, string.Empty);
            }

            set
            {
                string key = this.Context + CIsFeedbackKey;
                this.AddOrUpdateValue(key, value);
                this.Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the opt in selection was chosen.
        /// </summary>
        public bool OptIn
        {
            get
            {
                string key = this.Context + CIsOptInKey;
                return this.GetValueOrDefault<bool>(key, false);
            }

            set
            {
                string key = this.Context + CIsOptInKey;
                this.AddOrUpdateValue(key, value);
                this.Save();
            }
        }

        /// <summary>
        /// Gets or sets the string from the email adress textbox.
        /// </summary>
        public string Email
        {
            get
            {
                string key = this.Context + CIsEmailKey;
                return this.GetValueOrDefault<string>(key, string.Empty);
            }

            set
            {
                string key = this.Context + CIsEmailKey;
                this.AddOrUpdateValue(key, value);
                this.Save();
            }
        }

        /// <summary>
        /// Gets or sets the timestamp of the last send.
        /// </summary>
        public DateTime? LastSend
        {
            // Null means no submission has been recorded for this context.
            get
            {
                string key = this.Context + CIsSentKey;
                return this.GetValueOrDefault<DateTime?>(key, null);
            }

            set
            {
                string key = this.Context + CIsSentKey;
                this.AddOrUpdateValue(key, value);
                this.Save();
            }
        }

        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <param name="key">The keyword.</param>
        /// <param name="value">The value.</param>
        /// <returns>true if the value was stored, false if the key already held this same value.</returns>
        public bool AddOrUpdateValue(string key, Object value)
        {
            bool valueChanged = false;

            // If the key exists
            if (this.isolatedStore.Contains(key))
            {
                // If the value has changed
                if (this.isolatedStore[key] != value)
                {
                    this.isolatedStore[key] = value;
                    valueChanged = true;
                }
            }

            // Otherwise create the key.
            else
            {
                this.isolatedStore.Add(key, value);
                valueChanged = true;
            }
            return valueChanged;
        }

        /// <summary>
        /// Gets the value of the preference or the defalut value.
        /// </summary>
        /// <typeparam name="valueType">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>the preference if it exists in the application settings, the default value otherwise.</returns>
        public valueType GetValueOrDefault<valueType>(string key, valueType defaultValue)
        {
            valueType value;

            // If the key exists, retrieve the value
            if (this.isolatedStore.Contains(key))
            {
                // Throws InvalidCastException if the key holds a value of another type, so a key
                // must always be written with one type.
                value = (valueType)this.isolatedStore[key];
            }

            // Otherwise, use the default value.
            else
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Saves the local preferences stores into isolated storage without using any asynchronous methods.
        /// </summary>
        public void Save()
        {
            // Failures are swallowed. Values set before a failed save stay in memory only and may
            // be lost when the app closes.
            try
            {
                this.isolatedStore.Save();
            }
            catch (Exception)
            {
            }
        }
    }
}
