/*
 * Holds one floor's index, display name, enabled flag and two brushes as plain settable properties
 * that raise no change notification.
 */
using System.Windows.Media;

namespace CydeNo.UIProcess.ViewModels
{
    public class FloorViewModel
    {
        public int FloorIndex { get; set; }

        public string Name { get; set; }

        public bool IsEnable { get; set; }

        public Brush Brush { get; set; }

        public Brush Foreground { get; set; }
    }
}
