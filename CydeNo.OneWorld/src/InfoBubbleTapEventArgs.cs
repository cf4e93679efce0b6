using CydeNo.OneWorld.Entities;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Defines an object for info bubble tap event data.
    /// </summary>
    public class InfoBubbleTapEventArgs : MapHandledEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the InfoBubbleTapEventArgs class.
        /// </summary>
        public InfoBubbleTapEventArgs(IFlippable data)
        {
            // The data is stored as given; null is not rejected.
            InfoBubbleData = data;
        }

        /// <summary>
        /// Gets or sets info bubble data
        /// </summary>
        public IFlippable InfoBubbleData { get; set; }
    }
}
