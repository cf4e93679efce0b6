/*
 * Empty templated control whose appearance comes entirely from the style keyed to its type.
 */
using System.Windows.Controls;

namespace Drive.Controls
{
    public class MapCover : Control
    {
        public MapCover()
        {
            DefaultStyleKey = typeof(MapCover);
        }
    }
}
