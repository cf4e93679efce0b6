using System.Windows;
using System.Windows.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// One choice of a settings list: a title and a subtitle; one item of the group is checked.
    /// </summary>
    public class RadioButtonListItem : RadioButton
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(RadioButtonListItem), new PropertyMetadata(OnTitleChanged));

        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register("SubTitle", typeof(string), typeof(RadioButtonListItem), new PropertyMetadata(OnSubTitleChanged));

        private readonly TextBlock titleText = new TextBlock();
        private readonly TextBlock subTitleText = new TextBlock { Visibility = Visibility.Collapsed };

        public RadioButtonListItem()
        {
            var texts = new StackPanel();
            texts.Children.Add(titleText);
            texts.Children.Add(subTitleText);
            Content = texts;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadioButtonListItem)d).titleText.Text = (string)e.NewValue;
        }

        private static void OnSubTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (RadioButtonListItem)d;
            item.subTitleText.Text = (string)e.NewValue;
            item.subTitleText.Visibility = string.IsNullOrEmpty((string)e.NewValue) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
