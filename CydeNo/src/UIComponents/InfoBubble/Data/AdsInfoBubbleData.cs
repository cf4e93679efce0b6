/*
 * Data-contract serializable info bubble data for an ad, shown with AdsBubbleTemplate. It adds a
 * place id, a provider that raises change notification, a call to action and ad URIs to the
 * positional bubble data. The Distance setter keeps the given value only when the map's location
 * source reports Available and UIHelpers.ShowDistance accepts it. Otherwise it stores -1.
 */
using System;
using System.Runtime.Serialization;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Dto.Ads;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIComponents.InfoBubble.Data
{
    [DataContract(Name = "AdsInfoBubbleData")]
    [InfoBubbleType(typeof(AdsBubbleTemplate))]
    public class AdsInfoBubbleData : PositionInfoBubbleData
    {
        private string provider;

        public override Int32 Distance
        {
            get
            {
                return base.Distance;
            }
            set
            {
                // Any exception while reading the map service chain or calling ShowDistance also
                // leads to -1, so assigning a distance does not throw.
                try
                {
                    base.Distance = (MapService.Current != null &&
                            MapService.Current.MapControl != null &&
                            MapService.Current.MapControl.LocationSource != null &&
                            MapService.Current.MapControl.LocationSource.Status == LocationStatus.Available &&
                            UIHelpers.ShowDistance(value))
                        ? value
                        : -1;
                }
                catch (Exception)
                {
                    base.Distance = -1;
                }
            }
        }

        [DataMember]
        public string PlaceId { get; set; }

        [DataMember]
        public string Provider
        {
            get
            {
                return provider;
            }
            set
            {
                provider = value;
                // The property name is passed as a string, so it must be changed along with the
                // property name.
                OnPropertyChanged("Provider");
            }
        }

        [DataMember]
        public TeaserCallToActionResponse CallToAction { get; set; }

        [DataMember]
        public string AdDetailsUri { get; set; }

        [DataMember]
        public string AdIconBaseUri { get; set; }

        /// <summary>
        /// Data-contract deserialization does not run constructors, so this runs before the members
        /// are read in order to set IsMarkerAnimatable on restored objects.
        /// </summary>
        [OnDeserializing]
        public void OnAdsDeserializing(StreamingContext context)
        {
            IsMarkerAnimatable = true;
        }
    }
}
