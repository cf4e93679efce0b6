/*
 * Bubble data for a venue space, registered for PlaceBubble. It keys the base place data by the
 * space's Id, takes its title from the space's name and records the building the space belongs to.
 */
using System.Runtime.Serialization;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.OneWorld.Venue.Controls.InfoBubbles
{
    [InfoBubbleType(typeof(PlaceBubble))]
    [DataContract(Name = "SpaceInfoBubbleData")]
    internal sealed class SpaceInfoBubbleData : PlaceInfoBubbleData
    {
        /// <summary>
        /// The marker stays visible while the bubble is open and is not animated.
        /// </summary>
        public SpaceInfoBubbleData(Space space, EnablerSettings settings, string buildingId)
            : base(settings, space.Id)
        {
            this.Space = space;
            IsMarkerAnimatable = false;
            IsMarkerVisibleWhenOpened = true;

            this.Title = space.Name;
            this.BuildingId = buildingId;
        }

        public Space Space { get; set; }
        public string BuildingId { get; set; }
    }
}
