/*
 * Adds current and previous arrays of place results, each with a selected index and a flag saying
 * whether results exist.
 */
using CydeNo.Extensions.MapOverlaysCollection;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Search;
using System;
using System.Device.Location;

namespace CydeNo.UIProcess.ViewModels
{
    public interface IPlacesViewModel : IMapListViewModel
    {
        bool HasPlacesResults { get; }
        /// <summary>
        /// Only the arrays are settable here, and callers can't set the indices or the Has flags
        /// through this interface.
        /// </summary>
        Int32 SelectedResultIndex { get;}
        SearchResult[] PlacesResults { get; set; }
        bool HasPreviousResults { get; }
        Int32 PreviousSelectedResultIndex { get; }
        SearchResult[] PreviousResults { get; set; }    
    }
}
