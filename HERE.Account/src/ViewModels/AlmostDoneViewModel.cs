using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    /// <summary>
    ///     Provides model for AlmostDone page.
    /// </summary>
    public class AlmostDoneViewModel : AccountViewModel
    {
        /// <summary>
        /// Cancelled in Dispose, so an opt-in update still running when the page goes away is
        /// abandoned rather than left to complete.
        /// </summary>
        private readonly LatestWinsTaskExecutor
            _taskExecutor = new LatestWinsTaskExecutor();

        private readonly IAccountService _accountService;

        /// <summary>
        /// Both start true so Loading is true and ShowInterface is false until StartAlreadySignedIn
        /// runs from the constructor.
        /// </summary>
        private bool
            _accountLoading = true,
            _facebookLoading = true;

        private Uri _userPhoto;
        private bool _userPhotoLoading;
        private bool _userPhotoVisible;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AlmostDoneViewModel" /> class.
        /// </summary>
        public AlmostDoneViewModel(
            IAccountService accountService,
            IAnalyticsService analyticsService,
            IFtuService ftuService,
            TextService textService,
            IPageNameResolver pageNameResolver)
            : base(analyticsService, ftuService, textService, pageNameResolver)
        {
            _accountService = accountService;

            // Runs before any account data is read, so first-run setup counts the account flow as
            // finished even when no user is signed in.
            FtuService.FinishAccountFlow();

            StartNowCommand
                = new LastUsedAwaitableDelegateCommand(this, _ => StartNowAsync());
            MarketingLearnMoreCommand = new DelegateCommand(_ => { });
            StartAlreadySignedIn();
        }

        /// <summary>
        ///     Gets a value indicating whether page loading is in progress.
        /// </summary>
        public bool Loading => _facebookLoading || _accountLoading || _userPhotoLoading;

        /// <summary>
        ///     Gets a value indicating whether interface should be shown.
        /// </summary>
        public bool ShowInterface => !_facebookLoading && !_accountLoading;

        /// <summary>
        ///     Gets user photo URI.
        /// </summary>
        public Uri UserPhoto
        {
            get { return _userPhoto; }
            private set
            {
                if (value != _userPhoto)
                {
                    _userPhoto = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether user photo is visible.
        /// </summary>
        public bool UserPhotoVisible
        {
            get { return _userPhotoVisible; }
            private set
            {
                if (value != _userPhotoVisible)
                {
                    _userPhotoVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether placeholder photo should be shown.
        /// </summary>
        public bool ShowPlaceholderPhoto => !Loading && !_userPhotoVisible;

        /// <summary>
        ///     Gets a value indicating whether user photo should be shown.
        /// </summary>
        public bool ShowUserPhoto => !Loading && _userPhotoVisible;

        /// <summary>
        ///     Gets a user name.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        ///     Gets a user email.
        /// </summary>
        public string UserEmail { get; private set; }

        /// <summary>
        ///     Gets a value indicating whether a user agreed to receive
        ///     marketing communications.
        /// </summary>
        public bool OptInForMarketing { get; set; }

        /// <summary>
        /// Only this flag feeds ShowInterface together with _facebookLoading, so only this setter
        /// raises ShowInterface; the other two setters affect Loading alone.
        /// </summary>
        private bool AccountLoading
        {
            set
            {
                if (value != _accountLoading)
                {
                    _accountLoading = value;
                    RaiseLoadingChanged();
                    RaisePropertyChanged(() => ShowInterface);
                }
            }
        }

        private bool FacebookLoading
        {
            set
            {
                if (value != _facebookLoading)
                {
                    _facebookLoading = value;
                    RaiseLoadingChanged();
                }
            }
        }

        private bool UserPhotoLoading
        {
            set
            {
                if (value != _userPhotoLoading)
                {
                    _userPhotoLoading = value;
                    RaiseLoadingChanged();
                }
            }
        }

        /// <summary>
        ///     Gets a command to start using app.
        /// </summary>
        public ICommand StartNowCommand { get; }

        /// <summary>
        ///     Gets a command to open link about marketing program.
        /// </summary>
        public ICommand MarketingLearnMoreCommand { get; }

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
            _taskExecutor.CancelOwnedTask();
        }

        /// <inheritdoc />
        public override bool CanGoBack()
        {
            return false;
        }

        /// <inheritdoc />
        public override void Resume(IDictionary<string, object> state)
        {
            base.Resume(state);
            // A session that lost its token while suspended skips the rest of the page and ends
            // first-run setup.
            if (!_accountService.IsSignedInWithValidToken)
                FinishFtu();
        }

        private void StartAlreadySignedIn()
        {
            FacebookLoading = false;
            var user = _accountService.SignedInAccount;
            // With no signed-in account, AccountLoading stays true, so Loading remains true and
            // neither photo nor interface is shown.
            if (user == null)
                return;

            // Either name part may be null; concatenation treats null as empty, giving e.g. "Ann "
            // when LastName is null.
            UserName = user.FirstName + " " + user.LastName;
            RaisePropertyChanged(() => UserName);
            UserEmail = user.Email;
            RaisePropertyChanged(() => UserEmail);

            UserPhoto = user.PhotoUri;
            // Without a photo URI no load is awaited, so the placeholder can appear as soon as the
            // account is loaded.
            UserPhotoLoading = UserPhoto != null;

            AccountLoading = false;
            // Repeats the notification already raised by the AccountLoading setter; harmless
            // because it only re-reads computed properties.
            RaiseLoadingChanged();
            RaisePhotoVisibilityChanged();
        }

        /// <summary>
        ///     Tells page that user photo has been loaded.
        /// </summary>
        public void PhotoLoaded()
        {
            // A load callback after the photo was cleared would otherwise show an empty user photo
            // instead of the placeholder.
            if (UserPhoto == null)
                return;

            UserPhotoLoading = false;
            UserPhotoVisible = true;
            RaisePhotoVisibilityChanged();
        }

        private void RaisePhotoVisibilityChanged()
        {
            RaisePropertyChanged(() => ShowPlaceholderPhoto);
            RaisePropertyChanged(() => ShowUserPhoto);
        }

        private void RaiseLoadingChanged()
        {
            RaisePropertyChanged(() => Loading);
            // ShowPlaceholderPhoto and ShowUserPhoto both depend on Loading, so every loading
            // change must refresh them too.
            RaisePhotoVisibilityChanged();
        }

        private async Task CommitUserOptInAsync()
        {
            await _taskExecutor.ExecuteAsync(ct =>
                                                 _accountService.UpdateAccountInformationAsync(OptInForMarketing,
                                                                                                  ct));
        }

        private async Task StartNowAsync()
        {
            try
            {
                // Any failure, including cancellation, is swallowed so the user always leaves this
                // page; the opt-in is then simply not saved.
                await CommitUserOptInAsync();
            }
            catch (Exception)
            {
            }

            FinishFtu();
        }
    }
}
