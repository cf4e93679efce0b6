using System.Globalization;
using System.Windows.Navigation;
using HERE.Analytics.Phone.Cache;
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
            var config = FeedbackConfig.FromNavigationParameters(NavigationContext.QueryString);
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
            if (feedback.RatingSelected)
            {
                _storage.Score = feedback.Rating;
            }
            _storage.Feedback = feedback.Comments;
            _storage.Email = feedback.EmailAddress;
            _storage.OptIn = feedback.OptIn;
            base.OnNavigatedFrom(e);
        }
    }
}
