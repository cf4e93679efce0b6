/*
 * A radio button carrying two image-source dependency properties, background and center, which can
 * be bound or set like any WPF property. The constructor loads the XAML part and then applies a
 * style taken from the control's own resources.
 */
namespace CydeNo.OneWorld.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal partial class MapOptionThemeButton : RadioButton
    {
        /// <summary>
        /// Registered with a null default, so this reads null until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageSourceProperty =
            DependencyProperty.Register("BackgroundImageSource",
                                        typeof(ImageSource),
                                        typeof(MapOptionThemeButton),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty CenterImageSourceProperty =
            DependencyProperty.Register("CenterImageSource",
                                        typeof(ImageSource),
                                        typeof(MapOptionThemeButton),
                                        new PropertyMetadata(null));

        public MapOptionThemeButton()
        {
            this.InitializeComponent();

            // This must follow InitializeComponent, since that call loads the resources. If the
            // key is absent or is not a Style, the "as" cast yields null and the control's Style
            // is set to null.
            this.Style = this.Resources["MapOptionButtonStyle"] as Style;
        }

        public ImageSource BackgroundImageSource
        {
            get
            {
                // The cast holds because the property was registered with type ImageSource.
                return (ImageSource)this.GetValue(BackgroundImageSourceProperty);
            }

            set
            {
                this.SetValue(BackgroundImageSourceProperty, value);
            }
        }

        public ImageSource CenterImageSource
        {
            get
            {
                return (ImageSource)this.GetValue(CenterImageSourceProperty);
            }

            set
            {
                this.SetValue(CenterImageSourceProperty, value);
            }
        }
    }
}
