using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// A tile of the drawer menu: its title (shown while the tile has no other content) and icon. A tile that
    /// cannot be enabled stays disabled.
    /// </summary>
    public class MenuTile : Button, IMenuTile
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(MenuTile), new PropertyMetadata(OnTitleChanged));

        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(MenuTile), null);

        private bool canBeEnabled = true;

        public MenuTile()
        {
            this.DefaultStyleKey = typeof(MenuTile);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public bool CanBeEnabled
        {
            get { return canBeEnabled; }
            set
            {
                canBeEnabled = value;
                if (!value)
                    IsEnabled = false;
            }
        }

        public bool IsLandscape { private get; set; }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (MenuTile)d;
            if (tile.Content == null || tile.Content is string)
                tile.Content = e.NewValue;
        }
    }
}
