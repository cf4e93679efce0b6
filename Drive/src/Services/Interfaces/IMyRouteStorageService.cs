/*
 * Stores commutes: creates them asynchronously from start and end places with optional times, and
 * deletes them. It looks commutes up by id, as a full list or near a position, links favorites to
 * them, and synchronizes or deletes user data.
 */
using Drive.Entities;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface IMyRouteStorageService
    {
        bool IsSyncAllowed { get; set; }

        bool IsSynchronizing { get; }

        /// <summary>
        /// toTime and backTime are nullable, so a commute can be requested without either time.
        /// </summary>
        Task<ICommuteCreatedArgs> CreateCommuteAsync(Destination startPlace, Destination endPlace, DateTime? toTime, DateTime? backTime);

        void CancelCommuteCreation();

        bool DeleteCommute(ICommute commute);

        void AssociateFavourites(ICommute commute, Destination startPoint, Destination endPoint);

        IList<ICommute> GetAllCommutes();

        IList<ICommute> GetCommutesAround(GeoCoordinate geoCoordinate);

        ICommute GetCommuteById(uint commuteId);

        Destination GetDestinationForPlace(IMyPlace place);

        Task<MyRouteError> DeleteUserDataAsync();

        Task<MyRouteError> SynchronizeAsync();

        Task<MyRouteError> CancelSynchronizeAsync();
    }
}
