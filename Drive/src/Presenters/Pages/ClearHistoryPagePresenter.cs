using System.Linq;
using System.Threading.Tasks;
using Drive.Pages.Interfaces;
using Drive.Presenters.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Nokia.CALTATO;

namespace Drive.Presenters.Pages
{
    /// <summary>
    /// Clears the stored favorites, recent destinations, search history and commute data. Commute
    /// data is deleted on the server too, so clearing it needs the app online and a connection.
    /// </summary>
    public class ClearHistoryPagePresenter : IClearHistoryPagePresenter
    {
        private readonly IClearHistoryPage page;
        private readonly IFavoritesService favorites;
        private readonly IRecentDestinationsDB recents;
        private readonly IMyRouteStorageService myRouteStorage;
        private readonly IAppSettingsService appSettings;
        private readonly INetworkInfoService networkInfo;

        public ClearHistoryPagePresenter(IClearHistoryPage page)
        {
            this.page = page;
            favorites = ApplicationContext.Services.FavoritesService;
            recents = ApplicationContext.Services.RecentsStorage;
            myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            appSettings = ApplicationContext.Services.AppSettings;
            networkInfo = ApplicationContext.Services.NetworkInfo;
        }

        public bool IsFavoriteEmpty
        {
            get { return !favorites.Favorites.Any(); }
        }

        public bool IsRecentDestinationsEmpty
        {
            get { return recents.IsEmpty(); }
        }

        public bool IsSearchHistoryEmpty
        {
            get { return SearchHistoryDB.IsEmpty(); }
        }

        public bool IsCommutesDataEmpty
        {
            get { return myRouteStorage.GetAllCommutes().Count == 0; }
        }

        public async void ClearFavorites()
        {
            await favorites.RemoveAllAsync();
        }

        public void ClearRecentDestinations()
        {
            recents.RemoveAll();
        }

        public void ClearSearchHistory()
        {
            SearchHistoryDB.Delete();
        }

        /// <summary>
        /// Offline the user is asked to go online, without a connection told so; a failed deletion
        /// offers to try again. Each of these dialogs retries through this method.
        /// </summary>
        public async Task ClearCommutesAsync()
        {
            if (!appSettings.Online)
            {
                page.ShowGoOnlineDialog(ClearCommutesAsync);
                return;
            }

            if (!networkInfo.IsConnectionAvaliable())
            {
                page.ShowNoConnectionDialog(ClearCommutesAsync);
                return;
            }

            var error = await myRouteStorage.DeleteUserDataAsync();
            if (error != MyRouteError.None)
            {
                page.ShowCleanCommuteErrorDialog(ClearCommutesAsync);
            }
        }
    }
}
