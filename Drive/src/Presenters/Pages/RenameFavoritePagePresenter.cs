/*
 * Runs the rename-favorite page. It reads the favorite's title and ID from the phone application
 * state under the two keys below. Save and cancel appear both as icon buttons and as menu items,
 * and each pair shares a handler. Save is enabled only while the name has non-whitespace text.
 * Saving writes the new title through the favorites service, then pops back.
 */
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Shell;
using System;
using System.Windows.Controls;
using Drive.Pages.Common;
using Drive.Pages.Interfaces;
using Drive.Presenters.Pages;

namespace Drive.Presenters.Pages
{
    public class RenameFavoritePagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Keys for values read from PhoneApplicationService.Current.State. The ID value must be a
        /// boxed int because it is cast directly.
        /// </summary>
        public const string FAVORITE_TITLE = "RenameFavorite.FavoriteTitle";
        public const string FAVORITE_ID = "RenameFavorite.FavoriteId";

        private ApplicationBar applicationBar;
        private ApplicationBarIconButton saveButton;
        private ApplicationBarIconButton cancelButton;
        private ApplicationBarMenuItem saveItem;
        private ApplicationBarMenuItem cancelItem;

        private IFavoritesService favoritesService;

        private IRenameFavoritePage renameFavoritePage;

        public override void Setup(IPage page)
        {
            renameFavoritePage = page as IRenameFavoritePage;

            CreateApplicationBar();

            favoritesService = ApplicationContext.Services.FavoritesService;

            renameFavoritePage.NavigatedTo += OnNavigatedTo;
            renameFavoritePage.NameTextChanged += OnNameTextChanged;

            Deferred.Execute(() =>
            {
                // The bar is handed to the page through Deferred.Execute with a delay argument of
                // 0, not inside Setup itself.
                renameFavoritePage.Setup(applicationBar);
            }, 0);
        }

        private void CreateApplicationBar()
        {
            applicationBar = new ApplicationBar()
            {
                IsMenuEnabled = true,
                IsVisible = true,
                BackgroundColor = AppResources.Get<System.Windows.Media.Color>("UI_Application_Background_Color"),
                ForegroundColor = AppResources.Get<System.Windows.Media.Color>("UI_Application_Foreground_Color")
            };

            saveButton = new ApplicationBarIconButton()
            {
                IconUri = new Uri("/Assets/Images/ApplicationBar/appbar.save.png", UriKind.Relative),
                Text = Common.Assets.i18n.StringResources.wp7_drive_save_app_bar
            };

            cancelButton = new ApplicationBarIconButton()
            {
                IconUri = new Uri("/Assets/Images/ApplicationBar/appbar.cancel.png", UriKind.Relative),
                Text = Common.Assets.i18n.StringResources.wp7_drive_cancel_app_bar
            };

            saveItem = new ApplicationBarMenuItem()
            {
                Text = Common.Assets.i18n.StringResources.wp7_drive_save_app_bar
            };

            cancelItem = new ApplicationBarMenuItem()
            {
                Text = Common.Assets.i18n.StringResources.wp7_drive_cancel_app_bar
            };

            // Button and menu item share one handler, so both behave the same.
            saveButton.Click += OnSaveClick;
            saveItem.Click += OnSaveClick;

            cancelButton.Click += OnCancelClick;
            cancelItem.Click += OnCancelClick;

            applicationBar.Buttons.Add(saveButton);
            applicationBar.Buttons.Add(cancelButton);

            applicationBar.MenuItems.Add(saveItem);
            applicationBar.MenuItems.Add(cancelItem);
        }

        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (PhoneApplicationService.Current.State.ContainsKey(FAVORITE_TITLE))
            {
                // Prefills the text box with the stored title. If the key is absent, the box keeps
                // its current text.
                renameFavoritePage.NameText = PhoneApplicationService.Current.State[FAVORITE_TITLE].ToString();
            }
        }

        private void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // Both save controls toggle together. For example, "   " disables them and "Home"
            // enables them.
            saveItem.IsEnabled = saveButton.IsEnabled = !string.IsNullOrWhiteSpace(renameFavoritePage.NameText);
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            int id;
            if (PhoneApplicationService.Current.State.ContainsKey(FAVORITE_ID))
            {
                // The direct cast throws if the stored value is not an int.
                id = (int)PhoneApplicationService.Current.State[FAVORITE_ID];
            }
            else
            {
                // Without an ID, save does nothing and the page stays open.
                return;
            }

            Destination favorite = FavoritesHelper.GetFavoriteById(favoritesService, id);

            if (favorite != null)
            {
                favorite.CustomTitle = renameFavoritePage.NameText;
                // Type is cleared along with setting the custom title.
                favorite.Type = string.Empty;

                favoritesService.Update(favorite);
            }

            // Pops back even when no favorite with that ID was found.
            NavigationHelper.PopBack();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            NavigationHelper.PopBack();
        }
    }
}
