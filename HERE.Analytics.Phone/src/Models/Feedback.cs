using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace HERE.Analytics.Phone.Models
{
    /// <summary>
    /// Only [DataMember] members are persisted. ShowButtons, CanSubmit, ShowFeedbackView and
    /// ShowThanksView are always recomputed from the stored flags.
    /// </summary>
    [DataContract]
    internal class Feedback : INotifyPropertyChanged
    {
        /// <summary>
        /// The string from the comment textbox.
        /// </summary>
        [DataMember]
        public String Comments { get; set; }

        /// <summary>
        /// The string of the email adress textbox.
        /// </summary>
        [DataMember]
        public String EmailAddress { get; set; }

        /// <summary>
        /// The value of the slider.
        /// </summary>
        [DataMember]
        public Double Rating { get; set; }

        private Boolean _ratingSelected = false;

        /// <summary>
        /// Flag that indicates if the value of the slider is set.
        /// </summary>
        [DataMember]
        public Boolean RatingSelected
        {
            get
            {
                return _ratingSelected;
            }
            set
            {
                _ratingSelected = value;
                Notify("RatingSelected");
                Notify("CanSubmit");
                // ShowButtons depends on this flag, so bound views are told to refresh it as well.
                Notify("ShowButtons");
            }
        }

        /// <summary>
        /// Flag that indicates if the buttons should be shown.
        /// </summary>
        public Boolean ShowButtons
        {
            get
            {
                // Buttons appear only in car mode and only after a rating is chosen.
                return RatingSelected && InCarUi;
            }
        }

        /// <summary>
        /// Flag that indicates if the survey can be submitted.
        /// </summary>
        public Boolean CanSubmit
        {
            get
            {
                return RatingSelected;
            }
        }

        private Boolean _filledOut = false;

        /// <summary>
        /// Flag that indicates if the send button has been clicked once.
        /// </summary>
        [DataMember]
        public Boolean FilledOut
        {
            get
            {
                return _filledOut;
            }
            set
            {
                _filledOut = value;
                Notify("FilledOut");
                // FilledOut, AcceptedPolicy and Sent all feed the two view flags, so each of their
                // setters raises both.
                this.NotifyViewChanges();
            }
        }

        private Boolean _acceptedPolicy = false;

        /// <summary>
        /// Flag that indicates if the Allow Button of the rights of participation was clicked.
        /// </summary>
        [DataMember]
        public Boolean AcceptedPolicy
        {
            get
            {
                return _acceptedPolicy;
            }
            set
            {
                _acceptedPolicy = value;
                this.NotifyViewChanges();
            }
        }

        private Boolean _sent = false;

        /// <summary>
        /// Flag that indicates if the survey has been sent.
        /// </summary>
        [DataMember]
        public Boolean Sent
        {
            get
            {
                return _sent;
            }
            set
            {
                _sent = value;
                Notify("Sent");
                this.NotifyViewChanges();
            }
        }

        private Boolean _optIn = false;

        /// <summary>
        /// Flag that indicates if the participation has been accepted.
        /// </summary>
        [DataMember]
        public Boolean OptIn
        {
            get
            {
                return _optIn;
            }
            set
            {
                _optIn = value;
                Notify("OptIn");
            }
        }

        private Boolean _emailOptIn = false;

        /// <summary>
        /// Flag that indicates if the participation has been accepted.
        /// </summary>
        [DataMember]
        public Boolean EmailOptIn
        {
            get
            {
                return _emailOptIn;
            }
            set
            {
                _emailOptIn = value;
                Notify("EmailOptIn");
            }
        }

        /// <summary>
        /// The selected language of the survey.
        /// </summary>
        [DataMember]
        public String SurveyLanguage { get; set; }

        /// <summary>
        /// Flag indicating if the survey should be shown.
        /// </summary>
        public Boolean ShowFeedbackView
        {
            get
            {
                // Stays visible until Sent is set, whatever the other flags hold.
                return !this.Sent;
            }
        }

        /// <summary>
        /// Flag indicating, if the thanks result screen should be shown.
        /// </summary>
        public Boolean ShowThanksView
        {
            get
            {
                // All three flags must be true. With Sent set but FilledOut or AcceptedPolicy
                // false, neither view shows.
                return this.FilledOut && this.AcceptedPolicy && this.Sent;
            }
        }

        private Boolean _inCarUi = false;

        /// <summary>
        /// Flag that indicates if the view should be shown in 'Car Mode'
        /// </summary>
        [DataMember]
        public Boolean InCarUi
        {
            get
            {
                return _inCarUi;
            }
            set
            {
                _inCarUi = value;
                Notify("InCarUi");
                Notify("ShowButtons");
            }
        }

        /// <summary>
        /// Flag that indicates if the 'Second time launch' text should be shown.
        ///
        /// >= 30 days since last successful feedback
        /// </summary>
        [DataMember]
        public Boolean ShowSecondTimeLaunchText { get; set; }

        private Boolean _showPortraitInCarScrollButtons = false;

        /// <summary>
        /// Flag that indicates if the buttons in the thanks view should have their scroll buttons.
        /// </summary>
        [DataMember]
        public Boolean ShowPortraitInCarScrollButtons
        {
            get
            {
                return _showPortraitInCarScrollButtons;
            }
            set
            {
                _showPortraitInCarScrollButtons = value;
                Notify("ShowPortraitInCarScrollButtons");
            }
        }

        private Boolean _showLandscapeInCarScrollButtons = false;

        /// <summary>
        /// Flag that indicates if the buttons in the thanks view should have their scroll buttons.
        /// </summary>
        [DataMember]
        public Boolean ShowLandscapeInCarScrollButtons
        {
            get
            {
                return _showLandscapeInCarScrollButtons;
            }
            set
            {
                _showLandscapeInCarScrollButtons = value;
                Notify("ShowLandscapeInCarScrollButtons");
            }
        }

        private Boolean _surveyFeedback = false;

        /// <summary>
        /// Flag that indicates if the feedback has been set.
        /// </summary>
        [DataMember]
        public Boolean SurveryFeedback
        {
            get
            {
                return _surveyFeedback;
            }
            set
            {
                _surveyFeedback = value;
                Notify("SurveryFeedback");
            }
        }

        private void NotifyViewChanges()
        {
            Notify("ShowFeedbackView");
            Notify("ShowThanksView");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(String propertyName)
        {
            // The event is null while nothing is bound, so raising it unchecked would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
