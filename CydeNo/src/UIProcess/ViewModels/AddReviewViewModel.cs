using CydeNo.Extensions;
using CydeNo.i18n;
using System;


namespace CydeNo.UIProcess.ViewModels {
    /// <summary> Add review view model. </summary>
    public class AddReviewViewModel : ViewModelBase {
        /// <summary> The number of stars in a review. </summary> 
        private const int NumStars = 5;

        /// <summary> Review text threshold. After crossing this threshold it shows the character limit. </summary> 
        private const int ShowCharacterLimitWarning = 100;

        /// <summary> Minimum number of characters in a review. </summary> 
        private const int MinCharacters = 20;

        /// <summary> Maximum number of review character allowed. </summary> 
        private const int MaxCharactersAllowed = 2048;

        /// <summary> Review character limit template. </summary> 
        private const string CharacterLimitTemplate = "{0}/{1}";

        /// <summary> User rating. </summary> 
        private double userRating = 0d;

        /// <summary> _text box directions. </summary> 
        private string textBoxDirections = null;

        /// <summary> _character limit text. </summary> 
        private string characterLimitText = null;

        /// <summary> _text box enabled. </summary> 
        private bool textBoxEnabled = false;

        /// <summary> _send enabled. </summary> 
        private bool sendEnabled = false;

        /// <summary>
        /// Never returns 0. An unset or zero rating reads as 0.01, and SetRating always stores a
        /// whole number from 1 to 5.
        /// </summary>
        public double UserRating {
            get {
                if (userRating > 0)
                    return userRating;
                else
                    return 0.01D;
            }
            private set {
                userRating = value;
                OnPropertyChanged("UserRating");
            }
        }

        /// <summary> Gets text box directions string. </summary> 
        public string TextBoxDirectionString {
            get {
                // Shows the initial prompt with the minimum of 20 characters until the text box is
                // enabled or a direction text is set.
                if (string.IsNullOrEmpty(textBoxDirections) && !TextBoxEnabled)
                    return string.Format(LocalizedResourceStrings.ADDREVIEW_INPUTFIELD_LABEL, MinCharacters);

                return textBoxDirections;
            }
            private set {
                textBoxDirections = value;
                OnPropertyChanged("TextBoxDirectionString");
            }
        }

        /// <summary> Gets or sets the text box enabled. </summary> 
        public bool TextBoxEnabled {
            get {
                return textBoxEnabled;
            }
            private set {
                textBoxEnabled = value;
                OnPropertyChanged("TextBoxEnabled");
            }
        }

        /// <summary> Gets or sets the send enabled. </summary> 
        public bool SendEnabled {
            get {
                // Send needs both a rating and enough text, so setting sendEnabled alone is not
                // enough.
                return (sendEnabled && textBoxEnabled);
            }
            private set {
                sendEnabled = value;
                OnPropertyChanged("SendEnabled");
            }
        }

        /// <summary> Gets the maximum characters allowed in review text box. </summary> 
        public int MaxCharacters {
            get {
                return MaxCharactersAllowed;
            }
        }

        /// <summary> Gets or sets character limit text. </summary> 
        public string CharacterLimitText {
            get {
                return characterLimitText;
            }
            private set {
                characterLimitText = value;
                OnPropertyChanged("CharacterLimitText");
            }
        }

        /// <summary> Sets a rating based on the x-position of a touch and the current control width. </summary>
        public void SetRating(double xpos, double ratingWidth) {
            if ((ratingWidth / NumStars) == 0) {
                UserRating = 0;
            }
            double starWidth = ratingWidth / NumStars;
            // Clamps to whole stars. A width of 250 gives 50 per star, so x = 120 becomes
            // ceiling(2.4) = 3. Any x at or below 0 gives 1, and any x past the width gives 5.
            UserRating = Math.Min(Math.Max(Math.Ceiling(xpos / starWidth), 1), NumStars);

            // The getter never returns 0, so this enables the text box on every call.
            TextBoxEnabled = UserRating > 0;
        }

        #region textBox Implementation

        /// <summary> Handles the review text changed. </summary>
        public string HandleReviewTextChanged(string reviewText) {
            // Returns a state name: "MinCharLengthReached" once the text has 20 or more
            // characters, otherwise "Normal".
            if (!string.IsNullOrEmpty(reviewText)) {
                // The counter appears from 1948 characters (2048 - 100) onward and shows, for
                // example, "1950/2048".
                bool showCharacterLimit = reviewText.Length >= MaxCharactersAllowed - ShowCharacterLimitWarning;

                CharacterLimitText = (showCharacterLimit) ? CharacterLimitTemplate.Template(reviewText.Length, MaxCharactersAllowed) : string.Empty;

                SendEnabled = (reviewText.Length >= MinCharacters);
                if (SendEnabled) {
                    TextBoxDirectionString = string.Empty;
                    return "MinCharLengthReached";
                }
                // Shows how many characters are still missing. For example, 15 typed characters
                // gives 5 remaining.
                TextBoxDirectionString = string.Format(LocalizedResourceStrings.ADDREVIEW_INPUTFIELD_LABEL_EDITING, MinCharacters - reviewText.Length);
            } else {
                TextBoxDirectionString = string.Format(LocalizedResourceStrings.ADDREVIEW_INPUTFIELD_LABEL, MinCharacters);
            }

            return "Normal";
        }

        #endregion textBox Implementation
    }
}
