/*
 * Contract with an emptiness check for favorites, recent destinations, search history and commute
 * data, and a clear call for each.
 */
using System.Threading.Tasks;

namespace Drive.Presenters.Pages.Interfaces
{
    public interface IClearHistoryPagePresenter
    {
        bool IsFavoriteEmpty { get; }
        bool IsRecentDestinationsEmpty { get; }
        bool IsSearchHistoryEmpty { get; }
        bool IsCommutesDataEmpty { get; }

        void ClearFavorites();
        void ClearRecentDestinations();
        void ClearSearchHistory();
        /// <summary>
        /// The only asynchronous clear; it returns a Task that callers can await.
        /// </summary>
        Task ClearCommutesAsync();
    }
}
