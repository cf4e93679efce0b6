using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// Image button on the map whose image size is set by the map.
    /// </summary>
    public class MapImageButton : SimpleImageButton, IMapImageButton
    {
        public double ImageHeight { get; set; }

        public double ImageWidth { get; set; }
    }
}
