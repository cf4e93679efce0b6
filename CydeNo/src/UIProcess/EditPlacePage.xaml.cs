/*
 * Sets the favorite title of a place, either while the place is being added to a collection or
 * when an existing favorite is edited. OnNavigatedTo takes the place from an
 * EditPlaceNavigationMessage and may open the account sign-in pop-up. When input finishes, the
 * title is stored on the place; in adding mode the place is handed on to the collections list
 * page, otherwise the favorite is modified through ScbeService and the page goes back.
 */
using Place = CydeNo.Services.Entities.Place;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Navigation;
using HERE.Account;
using HERE.Account.Phone;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIProcess
{
    public partial class EditPlacePage
    {
        internal const string PageUrl = "/CydeNo;component/UIProcess/EditPlacePage.xaml";

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "OK")]
        public EditPlacePage()
        {
            this.InitializeComponent();

            // The check button and the save button share the same save handler.
            this.CheckButton.Click += this.OnSaveButtonClicked;
            this.SaveButton.Click += this.OnSaveButtonClicked;
            this.CancelEditButton.Click += this.OnCancelButtonClicked;
        }

        protected override string PageTombStoneId
        {
            get { return "EditPlacePage"; }
        }

        protected override string PageUri
        {
            get { return PageUrl; }
        }

        private Place.SearchResult Place
        {
            get; set;
        }

        protected override string GetPageTitle()
        {
            return i18n.LocalizedResourceStrings.EDITPLACENAMEPAGE_TITLE;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            var message = this.NavigationMessage as EditPlaceNavigationMessage;
            // Without a place result the page keeps its defaults, and neither the text nor the
            // character cap is set.
            if (message == null || message.Result == null)
            {
                return;
            }

            this.Place = message.Result;
            this.IsAddingItem = message.IsAddingItem;
            this.EditControl.InputText = message.InputText ?? this.Place.PlaceTitle;
            this.EditControl.MaxCharacterCount = 45;

            // The sign-in pop-up opens only on a new forward navigation, with sign-in required, no
            // signed-in account and a network that is not offline; returning to this page (for
            // example back from the pop-up) does not reopen it.
            if (!message.IsSignInRequired || AccountManager.AccountService.SignedInAccount != null || e == null
                || e.NavigationMode != NavigationMode.New
                || NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Offline)
            {
                return;
            }

            AccountManager.NavigateToPage(AccountPages.AccountsSignInPopUp,
                this.NavigationService, null);
        }

        protected override void HandleInputFinished(string name)
        {
            var place = this.Place;
            if ((name == null) || (place == null) || (ScbeService.Current == null))
            {
                return;
            }

            var trimmedName = name.Trim();
            // Falls back in order: trimmed input, then the place's Title, then the first formatted
            // address line with newlines turned into spaces. For example, "  " trims to "", so a
            // non-empty Title is used.
            place.FavoriteTitle = string.IsNullOrEmpty(trimmedName)
                                      ? string.IsNullOrEmpty(place.Title)
                                            ? Address.GetFormattedAddress(place.Address, "PlacesHeaderAddress")[0].CleanupFormattedAddress().Replace('\n', ' ')
                                            : place.Title
                                      : trimmedName;

            // In adding mode nothing is saved here; the place travels to the collections list page
            // in a new message.
            if (this.IsAddingItem)
            {
                NavigationMessage.Current = new CollectionsListNavigationMessage(place);
                this.NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/CollectionsListPage.xaml", UriKind.Relative));
            }
            else
            {
                ScbeService.Current.ModifyFavorite(place, true);
                // Republishes this page's own message before going back.
                NavigationMessage.Current = this.NavigationMessage;

                ScbeService.Current.CheckIfSyncPossibleAndGoBack();
            }
        }
    }
}
