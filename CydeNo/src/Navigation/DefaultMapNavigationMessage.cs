/*
 * Map navigation message of type Unknown that carries map state (center, zoom, tracking, box,
 * bubble data) plus a startup flag and marker results. Of the members declared here, only
 * IsStartupMessage and Markers are serialized through the data contract, so the other flags come
 * back as false or null after a round trip. FromNavigationMessage turns another map message into
 * one of these, and ApplyMapState adds startup handling after the base restore.
 */
using System.Device.Location;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIProcess;
using P = CydeNo.Services.Places;

namespace CydeNo.Navigation
{
    [DataContract(Name = "DefaultMapNavigationMessage")]
    public sealed class DefaultMapNavigationMessage : MapNavigationMessage
    {
        /// <summary>
        /// Passes null data and no center, zoom or box to the base, so only the startup flag is
        /// set.
        /// </summary>
        public DefaultMapNavigationMessage(bool isStartupMessage = false) :
            base(NavigationMessageType.Unknown, null)
        {
            IsStartupMessage = isStartupMessage;
        }

        public DefaultMapNavigationMessage(bool tracking, double zoom, GeoCoordinate center, LocationRectangle box, IFlippable bubbleData) :
            this(null, tracking, zoom, center, box, bubbleData)
        {
        }

        public DefaultMapNavigationMessage(object data, bool tracking, double zoom, GeoCoordinate center, LocationRectangle box, IFlippable bubbleData) :
            base(NavigationMessageType.Unknown, data, tracking, zoom, center, box, bubbleData)
        {
        }

        [DataMember(Name= "mapstartupmode")]
        public bool IsStartupMessage { get; set; }

        [DataMember(Name = "markers")]
        public SearchResult[] Markers { get; set; }
        
        [IgnoreDataMember]
        public bool ShowPin { get; set; }

        [IgnoreDataMember]
        public string PlaceTitle { get; set; }
                
        [IgnoreDataMember]
        public bool OpenInfoBubble { get; set; }

        [IgnoreDataMember]
        public bool UnsupportedVersion { get; set; }

        /// <summary>
        /// Copies only Center and ZoomLevel; tracking, box, bubble data and markers are not carried
        /// over. Returns null when navMessage is null or is not a MapNavigationMessage.
        /// </summary>
        public static DefaultMapNavigationMessage FromNavigationMessage(NavigationMessage navMessage, bool isStartupMessage = false)
        {
            var msg = navMessage as MapNavigationMessage;
            if (msg != null)
            {
                var defaultMsg = new DefaultMapNavigationMessage(isStartupMessage)
                {
                    Center = msg.Center,
                    ZoomLevel = msg.ZoomLevel
                };
                return defaultMsg;
            }
            return null;
        }
        
        public override void ApplyMapState(bool applyBubbleData= true)
        {
            base.ApplyMapState(applyBubbleData);
            // Checked after the base call, so startup handling runs once the map state has been
            // applied.
            if (IsStartupMessage)
            {
                MapService.Current.HandleStartup();
            }
        }
    }
}
