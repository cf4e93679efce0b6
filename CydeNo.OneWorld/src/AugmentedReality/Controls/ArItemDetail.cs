/*
 * Builds a black panel in code, with a white wrapping title at the top left and a grey distance
 * label at the bottom right. Title and Distance read and write those two text blocks, which exist
 * only once the constructor has run InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    class ArItemDetail : UserControl
    {
        public const int DetailsMinWidth = 110;
        public const int DetailsMaxWidth = 198;
        private TextBlock titleBlock;
        private TextBlock distanceBlock;

        public ArItemDetail()
        {
            Content = InitializeComponent();
        }

        public string Title
        {
            get
            {
                return titleBlock.Text;
            }
            set
            {
                titleBlock.Text = value;
            }
        }

        public string Distance
        {
            get
            {
                return distanceBlock.Text;
            }
            set
            {
                distanceBlock.Text = value;
            }
        }


        /// <summary>
        /// Height is pinned to Texture.IconHeight (77), and width is limited to the range
        /// DetailsMinWidth to DetailsMaxWidth (110 to 198).
        /// </summary>
        private UIElement InitializeComponent()
        {
            var contentGrid = new Grid()
            {
                Background = new SolidColorBrush(Colors.Black),
            };

            titleBlock = new TextBlock()
            {
                FontSize = 22,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(12, 7, 0, 5)
            };
            Grid.SetRow(titleBlock, 0);

            distanceBlock = new TextBlock()
            {
                FontSize = 18,
                Foreground = new SolidColorBrush(Color.FromArgb(255,153, 153, 153)),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin= new Thickness(12, 0, 10, 12)
            };
            Grid.SetRow(distanceBlock, 1);

            contentGrid.Children.Add(titleBlock);
            contentGrid.Children.Add(distanceBlock);

            MinHeight = Texture.IconHeight;
            MaxHeight = Texture.IconHeight;
            MinWidth = DetailsMinWidth;
            MaxWidth = DetailsMaxWidth;

            return contentGrid;
        }

    }
}
