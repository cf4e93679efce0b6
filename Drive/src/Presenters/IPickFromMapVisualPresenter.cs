/*
 * Visual pick-from-map contract: start, stop, terminate, reset the POI, a manual POI-hiding flag,
 * and PickedFromMap.
 */
using System;
using Drive.Presenters.Controls;

namespace Drive.Presenters
{
    public interface IPickFromMapVisualPresenter
    {
        void Start();
        void Stop();
        void Terminate();
        void ResetPoi();

        bool HidePoiManually { get; set; }
        
        event EventHandler<PickFromMapEventArgs> PickedFromMap;
    }
}
