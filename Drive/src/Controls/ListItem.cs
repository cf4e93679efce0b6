using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Drive.Controls
{
    /// <summary>
    /// A tappable row of a list page: an icon, a title and a subtitle.
    /// </summary>
    public class ListItem : Button
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ListItem), new PropertyMetadata(OnImageSourceChanged));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ListItem), new PropertyMetadata(OnTitleChanged));

        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register("SubTitle", typeof(string), typeof(ListItem), new PropertyMetadata(OnSubTitleChanged));

        private readonly Image image = new Image();
        private readonly TextBlock titleText = new TextBlock();
        private readonly TextBlock subTitleText = new TextBlock { Visibility = Visibility.Collapsed };

        public ListItem()
        {
            var texts = new StackPanel();
            texts.Children.Add(titleText);
            texts.Children.Add(subTitleText);
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(image);
            row.Children.Add(texts);
            Content = row;
        }

        public ImageSource ImageSource
        {
            get { return GetValue(ImageSourceProperty) as ImageSource; }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Shown under the title; an empty subtitle takes no room.
        /// </summary>
        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ListItem)d).image.Source = e.NewValue as ImageSource;
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ListItem)d).titleText.Text = (string)e.NewValue;
        }

        private static void OnSubTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (ListItem)d;
            item.subTitleText.Text = (string)e.NewValue;
            item.subTitleText.Visibility = string.IsNullOrEmpty((string)e.NewValue) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
