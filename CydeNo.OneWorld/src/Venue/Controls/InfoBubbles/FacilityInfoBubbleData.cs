namespace CydeNo.OneWorld.Venue.Controls.InfoBubbles
{
    using System.Runtime.Serialization;
    using CydeNo.OneWorld.Venue.ViewModels;
    using System.Windows;

    /// <summary>
    ///     Facility marker class.
    /// </summary>    
    [DataContract(Name = "FacilityInfoBubbleData")]
    [InfoBubbleType(typeof(TitleBubble))]
    public sealed class FacilityInfoBubbleData : BubbleMarker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FacilityInfoBubbleData"/> class.
        /// </summary>
        /// <param name="facility">Facility instance.</param>
        public FacilityInfoBubbleData(Facility facility)
        {
            this.Facility = facility;

            // This moves the anchor 10 units up on the y axis.
            this.AnchorOffset = new Point(0, -10);
            this.IsMarkerAnimatable = false;
            this.IsMarkerVisibleWhenOpened = true;

            // Title is copied once from the facility name. Replacing Facility later does not
            // update it, and a null facility throws here.
            this.Title = this.Facility.Name;
        }

        /// <summary>
        ///     Gets or sets facility instance.
        /// </summary>        
        public Facility Facility { get; set; }
    }
}
