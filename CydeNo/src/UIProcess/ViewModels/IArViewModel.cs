/*
 * Extends the places view model with LiveSight. Read-only flags and the current ArView describe
 * its state, and calls start, stop, suspend, resume and monitor it.
 */
using System.Device.Location;

namespace CydeNo.UIProcess.ViewModels
{
    public interface IArViewModel : IPlacesViewModel
    {
        bool IsCurrentPositionCentered { get; }
        bool InArMapMode { get; }
        bool IsLiveSightStarted { get; }
        bool IsLiveSightVisible { get; }
        bool IsArInPlaybackMode { get; }
        ArView CurrentLiveSightView { get; }
        GeoCoordinate ArLocation { get; }
        /// <summary>
        /// Both result arrays are read-only here, unlike the inherited PlacesResults, which has a
        /// setter.
        /// </summary>
        Services.Entities.Place.SearchResult[] ArResults { get; }
        Services.Entities.Place.SearchResult[] BaseResults { get; }

        void StartLiveSight();
        /// <summary>
        /// animate defaults to true, and passing false stops without the animation.
        /// </summary>
        void StopLiveSight(bool animate = true);
        void ResumeLiveSight();
        void SuspendLiveSight();
        void RequestLiveSightPlaces();
        void CancelPlacesHandling();
        void StartLiveSightMonitoring();
        void StopLiveSightMonitoring();
    }
}
