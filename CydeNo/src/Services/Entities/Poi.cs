using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Entities
{
    /// <summary>
    /// A point of interest of the map itself rather than of the places service; it cannot be
    /// kept as a favourite.
    /// </summary>
    public class Poi : SearchResult
    {
    }
}
