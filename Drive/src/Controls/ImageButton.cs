using System.Windows.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// A button drawn as an image (the image comes with its style).
    /// </summary>
    public class ImageButton : Button
    {
    }
}
