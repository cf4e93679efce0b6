/*
 * Holds thumbnail and fullscreen values of an image, both typed only as object.
 */
namespace CydeNo.Services.Entities.Place
{
    public class ImageDimensions
    {
        public object Thumbnail { get; set; }

        public object Fullscreen { get; set; }
    }
}
