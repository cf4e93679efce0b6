/*
 * A user control that shows a text label and paints its background by a selected flag: the phone
 * accent brush when selected, a resource brush from its own resources otherwise. Text is held in a
 * dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Drive.FrameworkExtensions;

namespace Drive.Controls
{
    public partial class MapModeSwitchItem : UserControl
    {
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Starts false, but nothing paints the background until Selected is first assigned.
        /// </summary>
        private bool selected = false;
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // Repaints on every set, even when the value is unchanged.
                if (value)
                    SwitchItem.Background = AppResources.Get<Brush>("PhoneAccentBrush");
                else
                    SwitchItem.Background = (Brush)Resources["NonSelectedBgColor"];
                selected = value;
            }
        }

        public MapModeSwitchItem()
        {
            InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MapModeSwitchItem), null);
    }
}
