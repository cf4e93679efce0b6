namespace CydeNo.OneWorld
{
    using System.Threading.Tasks;
    using System;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.ComponentModel;
    using CydeNo.OneWorld.Venue.Controls.InfoBubbles;

    /// <summary>
    /// Represents an InfoBubble UI component.
    /// </summary>
    [DataContract(Name = "InfoBubbleData")]
    [InfoBubbleType(typeof(TitleBubble))]
    [KnownType(typeof(IconInfoBubbleData))]
    [KnownType(typeof(BuildingInfoBubbleData))]
    [KnownType(typeof(FacilityInfoBubbleData))]
    [KnownType(typeof(PositionInfoBubbleData))]
    [KnownType(typeof(MyPositionInfoBubbleData))]
    [KnownType(typeof(RevGeoInfoBubbleData))]
    [KnownType(typeof(PtInfoBubbleData))]
    [KnownType(typeof(SpaceInfoBubbleData))]
    [KnownType(typeof(PlaceInfoBubbleData))]
    public class BubbleMarker : Marker, IFlippable, INotifyPropertyChanged
    {
        private bool isTiltable = true;

        public BubbleMarker()
            : base()
        {
            IsMarkerAnimatable = true;
        }

        /// <summary>
        /// Occurs when the info bubble content is tapped.
        /// </summary>
        public event InfoBubbleTapEventHandler ContentTap;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the IsTiltable property value has changed.
        /// </summary>
        public event EventHandler IsTiltableChanged;

        /// <summary>
        /// Gets or sets whether the Marker can be animated together with the Map.
        /// </summary>
        public bool IsMarkerAnimatable { get; set; }

        /// <summary>
        /// Gets or sets whether the Marker is visible when the Bubble is opened.
        /// </summary>
        public bool IsMarkerVisibleWhenOpened { get; set; }

        /// <summary>
        /// Gets a value indicating whether the info bubble is opened.
        /// </summary>
        public bool IsOpen
        {
            // Open means the layer's current bubble holds this marker as its data. Any other
            // marker's bubble leaves this false.
            get { return BubbleLayer != null && BubbleLayer.InfoBubble != null && BubbleLayer.InfoBubble.Data == this; }
        }

        /// <summary>
        /// Gets a value indicating whether object contains valid data.
        /// </summary>
        public virtual bool ContainsValidData
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets whether the object can be flipped.
        /// </summary>
        [DataMember(Name = "istiltable")]
        public virtual bool IsTiltable
        {
            get { return isTiltable; }
            set
            {
                isTiltable = value;

                // Raised on every set, even when the value does not change.
                if (IsTiltableChanged != null)
                {
                    IsTiltableChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the anchor position of the BubbleMarker.
        /// </summary>
        public Point AnchorOffset { get; set; }

        /// <summary>
        /// Gets or sets the unique title for this BubbleMarker.
        /// </summary>
        public override string Title
        {
            get { return base.Title; }
            set
            {
                base.Title = value;
                // Notifies on every set, even when the title does not change.
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets the BubbleLayer that contains this BubbleMarker.
        /// </summary>
        internal BubbleLayer BubbleLayer { get; set; }

        /// <summary>
        /// Calls the ShowBubble method of the associated BubbleLayer, showing the info bubble with use animation.
        /// </summary>
        /// <returns></returns>
        public async Task Open()
        {
            await Open(true);
        }

        /// <summary>
        /// Calls the ShowBubble method of the associated BubbleLayer, showing the info bubble with or without animation.
        /// </summary>
        /// <returns></returns>
        public async Task Open(bool useAnimation)
        {
            // Without a BubbleLayer the marker cannot show a bubble, so the call does nothing.
            if (BubbleLayer != null)
            {
                var op = BubbleLayer.ShowInfoBubble(this, useAnimation);
                // Open completes only once the layer's ShowInfoBubble task finishes. Without a
                // BubbleLayer the call does nothing.
                await op;
            }
        }

        public async Task Close()
        {
            await Close(true);
        }

        public async Task Close(bool useAnimation)
        {
            // Hides the layer's bubble only when it belongs to this marker, so closing one marker
            // never closes another marker's bubble.
            if (IsOpen && BubbleLayer != null)
            {
                await BubbleLayer.HideInfoBubble(useAnimation);
            }
        }

        /// <summary>
        /// Handled is set only when someone subscribes to ContentTap, so an unhandled tap can still
        /// be handled elsewhere.
        /// </summary>
        internal void RaiseContentTapped(object sender, InfoBubbleTapEventArgs args)
        {
            if (ContentTap != null)
            {
                ContentTap(sender, args);
                args.Handled = true;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // A null or empty name is dropped, so this never sends the notification for all
            // properties at once.
            if (PropertyChanged != null && !String.IsNullOrEmpty(propertyName))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
