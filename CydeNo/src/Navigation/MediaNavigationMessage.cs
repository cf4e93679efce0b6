using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Message which can be passed by NavigationService.
    /// This message contains required information for MeadiaPage page.
    /// </summary>
    [DataContract(Name = "MediaNavigationMessage")]
    public class MediaNavigationMessage : NavigationMessage
    {

        /// <summary>
        /// Creates a new MediaNavigationMessage
        /// </summary>
        /// <param name="images">Items to show on the page</param>
        /// <param name="selectedIndex">The selected index.</param>
        public MediaNavigationMessage(ImageContent[] images, int selectedIndex = 0)
            :base(NavigationMessageType.PlaceMedia)
        {
            // Nothing ties selectedIndex to the bounds of images. Callers must keep it inside the
            // array. The default is the first item.
            Images = images;
            SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        /// <value>
        /// The images.
        /// </value>
        [DataMember(Name = "Images")]
        public ImageContent[] Images { get; set; }

        /// <summary>
        /// Index into Images of the item shown first.
        /// </summary>
        [DataMember(Name = "SelectedIndex")]
        public int SelectedIndex { get; set; }
    }
}
