/*
 * Map marker that shows a view cone at the location source's current position and swaps its image
 * as the pitch changes. At construction it builds four copies of one cone image with
 * MediaManipulationHelper.PitchImage, each tied to a cosine-of-pitch factor. UpdatePitch picks the
 * copy for a given cosine and scales the marker height by that factor. Location events keep the
 * marker's Location in step with the source until Deactivate unsubscribes.
 */
using System;
using System.Device.Location;
using System.Windows;

namespace CydeNo.OneWorld
{
    internal class ViewConeMarker : Marker
    {
        #region Fields

        private readonly WeakEventListener<ViewConeMarker, object, GeoCoordinate> locChangeWeakEventListener;

        /// <summary>
        /// Parallel arrays: slot i holds the image built with factor markersDataAngles[i], about
        /// 0.7, 0.8, 0.9 and 1.0 in order.
        /// </summary>
        private readonly byte[][] markersDataByAngleIndex = new byte[4][];
        private readonly double[] markersDataAngles = new double[4];
        private readonly Uri activeImageUri = new Uri("/CydeNo.OneWorld;component/Images/myPos_compassCone.png", UriKind.Relative);

        private readonly ILocationSource locationSource;

        private readonly Size markerSize;

        #endregion // Fields
        

        public ViewConeMarker(ILocationSource locationSource)
        {
            if(locationSource == null)
                throw new ArgumentNullException("locationSource");

            this.locationSource = locationSource;
            this.markerSize = new Size( (144* ScreenHelper.CurrentToWxgaScale), 131 * ScreenHelper.CurrentToWxgaScale);

            // Relative origin at bottom center, so that point stays fixed under render transforms.
            this.MarkerImage.RenderTransformOrigin = new Point(0.5, 1d);
            this.MarkerImage.ImageData.Size = this.markerSize;

            this.locChangeWeakEventListener = new WeakEventListener<ViewConeMarker, object, System.Device.Location.GeoCoordinate>(this) { OnEventAction = (i, s, e) => i.OnLocationChanged(s, e) };
            this.locationSource.LocationChanged += this.locChangeWeakEventListener.OnEvent;

            InitializePitchMarkersData();
            this.CurrentMarkerCosPitch = 1;
            this.CurrentMarkerIndex = this.GetIconDataIndex(this.CurrentMarkerCosPitch);
            this.Location = this.locationSource.Location;

            // Forced because CurrentMarkerIndex already matches a cosine of 1, so an unforced call
            // would load no image data.
            this.UpdatePitch(1d, force: true);
        }
        #region Properties

        protected int CurrentMarkerIndex { get; set; }
        protected double CurrentMarkerCosPitch {get;set;}
        #endregion // Properties


        #region Methods

        public void UpdatePitch(double cosPitch, bool force = false)
        {
            if (this.MarkerImage == null || this.MarkerImage.ImageData == null)
                return;

            //
            // Change the icon only if there is a percieved change in the tilt angle
            // Return from here for optimization
            //
            if(!force && !(Math.Abs(this.CurrentMarkerCosPitch - cosPitch) > 0.05))
            {
                return;
            }

            this.CurrentMarkerCosPitch = cosPitch;

            // A new image is loaded only when the cosine lands in a different slot or the call is
            // forced. A slot with no data leaves the current image and index unchanged.
            int iconDataIndex = this.GetIconDataIndex(cosPitch);
            if (iconDataIndex != this.CurrentMarkerIndex || force)
            {
                byte[] markerData = this.markersDataByAngleIndex[iconDataIndex];
                if (markerData != null)
                {
                    this.CurrentMarkerIndex = iconDataIndex;
                    // Width stays fixed while height is multiplied by the slot's factor.
                    this.MarkerImage.ImageData.Size = new Size(this.markerSize.Width, this.markerSize.Height*this.markersDataAngles[iconDataIndex]);
                    this.MarkerImage.ImageData.Data = markerData;
                }
            }
        }

        public void Deactivate()
        {
            this.locationSource.LocationChanged -=  locChangeWeakEventListener.OnEvent;
        }

        #endregion // Methods

        #region Event Handlers

        protected void OnLocationChanged(object sender, GeoCoordinate geoCoordinate)
        {                      
            // The event's coordinate is ignored; the marker re-reads the source's Location
            // instead.
            Location = locationSource.Location;
        }

        #endregion // Event Handlers


        #region Helpers

        protected int GetIconDataIndex(double cos)
        {
            int iconDataIndex = 0;
            // Picks the first slot whose factor is at least the cosine. Example: 0.85 selects slot
            // 2 (0.9) and 0.72 selects slot 1 (0.8). Cosines below 0.7, and any value above every
            // factor, fall back to slot 0.
            for (int i = 0; i < 4; ++i)
            {
                if (cos <= this.markersDataAngles[i])
                {
                    iconDataIndex = i;

                    break;
                }
            }

            return iconDataIndex;
        }


        private void InitializePitchMarkersData()
        {
            byte[] originalImage = MediaManipulationHelper.GetResourceBytes(this.activeImageUri);

            for (int i = 0; i < 4; i++)
            {
                // Factors run from 0.7 to 1.0 in steps of 0.1. PitchImage receives the same factor
                // that UpdatePitch later uses for the height.
                double angle = 0.6 + (i+1) * 0.1;
                this.markersDataAngles[i] = angle;
                this.markersDataByAngleIndex[i] = MediaManipulationHelper.PitchImage(originalImage, this.markersDataAngles[i]);
            }
        }


        #endregion // Helpers
    }
}
