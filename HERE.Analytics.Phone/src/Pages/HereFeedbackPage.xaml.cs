using System;
using System.Globalization;
using System.Windows;
using System.Windows.Navigation;
using HERE.Analytics.Phone.Cache;
using HERE.Analytics.Phone.L10n.Resx;
using HERE.Analytics.Phone.Models;
using Microsoft.Phone.Controls;

namespace HERE.Analytics.Phone.Pages
{
    /// <summary>
    /// The feedback page that <see cref="FeedbackConfig"/> opens: a score, a comment and an e-mail
    /// address. Answers not yet sent are kept per project and release for the next visit.
    /// </summary>
    public partial class HereFeedbackPage : PhoneApplicationPage
    {
        private FeedSurveyIsolatedStorage _storage;
        private FeedbackConfig _config;

        public HereFeedbackPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the configuration from the page parameters and restores the kept answers; a
        /// stored score below zero means no score was chosen yet.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var config = _config = FeedbackConfig.FromNavigationParameters(NavigationContext.QueryString);
            _storage = new FeedSurveyIsolatedStorage { Context = config.Context };
            double score = _storage.Score;
            DataContext = new Feedback
            {
                Rating = score < 0 ? 0 : score,
                RatingSelected = score >= 0,
                Comments = _storage.Feedback,
                EmailAddress = _storage.Email,
                OptIn = _storage.OptIn,
                EmailOptIn = config.EmailOptIn,
                InCarUi = config.Style == FeedbackConfig.UIStyle.InCar,
                SurveyLanguage = CultureInfo.CurrentUICulture.Name
            };
        }

        /// <summary>
        /// Keeps the answers when the page is left.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            var feedback = (Feedback)DataContext;
            if (feedback.Sent)
            {
                // Sent answers are not kept: the next visit starts empty.
                feedback = new Feedback { Rating = -1, RatingSelected = true, Comments = string.Empty, EmailAddress = string.Empty };
            }
            if (feedback.RatingSelected)
            {
                _storage.Score = feedback.Rating;
            }
            _storage.Feedback = feedback.Comments;
            _storage.Email = feedback.EmailAddress;
            _storage.OptIn = feedback.OptIn;
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Sends the answers once a score is chosen (the comment may stay empty) through the client
        /// that opened the page, stores the time of the send, which keeps feedback closed for a day,
        /// and goes back. A second tap while sending sends nothing more.
        /// </summary>
        private async void OnSendClick(object sender, RoutedEventArgs e)
        {
            var feedback = (Feedback)DataContext;
            if (!feedback.CanSubmit)
            {
                MessageBox.Show(AppResources.NwwpNPSPleaseTapToScoreText);
                return;
            }
            if (feedback.FilledOut)
            {
                return;
            }
            feedback.FilledOut = true;
            await Client.FeedbackSender.SendFeedbackAsync(_config, feedback.Rating, feedback.Comments, feedback.EmailOptIn, feedback.EmailAddress);
            _storage.LastSend = DateTime.UtcNow;
            feedback.Sent = true;
            NavigationService.GoBack();
        }
    }
}
