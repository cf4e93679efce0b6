/*
 * Keeps recent destinations, with add, remove, clear, listing and an emptiness check.
 */
using Drive.Entities;
using System.Collections.Generic;

namespace Drive.Services.Interfaces
{
    public interface IRecentDestinationsDB
    {
        void Add(Destination destination);

        IEnumerable<Destination> GetRecents();

        bool IsEmpty();

        void Remove(Destination destination);

        void RemoveAll();
    }
}
