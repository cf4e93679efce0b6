/*
 * Builds a fixed-size black panel in code, with a wrapping white title and a smaller grey distance
 * line. Title and Distance read and write those text blocks directly, and the panel's height is
 * pinned to Texture.IconHeight.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CydeNo;
using CydeNo.OneWorld;
using Nokia.CALTATO;

namespace Drive.Controls
{
    class ArItemDetail : UserControl
    {
        private TextBlock titleBlock;
        private TextBlock distanceBlock;

        public const int DetailsMinWidth = 240;
        public const int DetailsMaxWidth = 240;

        public ArItemDetail()
        {
            // InitializeComponent creates titleBlock and distanceBlock, so Title and Distance
            // depend on this call having run.
            Content = InitializeComponent();
        }

        public string Title
        {
            get { return titleBlock.Text; }
            set { titleBlock.Text = value; }
        }
        

        public string Distance
        {
            get { return distanceBlock.Text; }
            set { distanceBlock.Text = value; }
        }

        private UIElement InitializeComponent()
        {
            var rootContainer =  new Grid {
                    Background = new SolidColorBrush(Colors.Black)
            };

            titleBlock = new TextBlock {
                FontSize = 30,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(12, 7, 0, 5)
            };
            Grid.SetRow(titleBlock, 0);

            distanceBlock = new TextBlock { 
                FontSize = 26,
                Foreground = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153)),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(12, 0, 10, 12)
            };
            Grid.SetRow(distanceBlock, 1);

            rootContainer.Children.Add(titleBlock);        
            rootContainer.Children.Add(distanceBlock);

            MinHeight = Texture.IconHeight;
            MaxHeight = Texture.IconHeight;

            MinWidth = DetailsMinWidth;
            MaxWidth = DetailsMaxWidth;

            return rootContainer;
        } 
    }
}
