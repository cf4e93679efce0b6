/*
 * Holds the favorite destinations with add, remove, update and retrieve operations. It also
 * synchronizes them asynchronously and raises SynchronizeCompleted with the same response type
 * that the sync tasks return.
 */
using Drive.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface IFavoritesService
    {
        event EventHandler<FavoriteSyncronizedResponse> SynchronizeCompleted;

        IEnumerable<Destination> Favorites { get; }

        void Add(Destination destination);

        void Remove(Destination destination);

        /// <returns>True if operation succeed, otherwise false</returns>
        Task<bool> RemoveAllAsync();

        void RetrieveFavorites();

        void Update(Destination destination);

        Task<FavoriteSyncronizedResponse> Syncronize();

        bool IsSynchronizing { get; }

        /// <summary>
        /// Lets a caller await a synchronization that is already in progress, as reported by
        /// IsSynchronizing.
        /// </summary>
        Task<FavoriteSyncronizedResponse> WaitOngoingSynchronizationCompleted();

        void ResetLastSyncTime();

        bool CheckAndHandleAccountSynchronizationPossible();
    }
}
