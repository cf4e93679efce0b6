/*
 * A drawer panel that shows the next maneuver's arrow, distance and street name, recolored for GPS
 * availability and rearranged for orientation. The Orientation setter caches the landscape flag
 * and then runs the layout steps in order: it moves DistanceBlock between LayoutRoot and
 * LeftPanelContent, realigns the street and distance text, and applies font sizes and element
 * sizes from resources. GetTargetOffset records the drawer state it is asked about, and SetSizes
 * uses that state to move the panel again after its Height changes. The text setters skip
 * unchanged values, and a new street name re-runs street alignment. While a touch is held, the
 * panel dims to 0.7 opacity.
 */
using System;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Drive.Controls
{
    public partial class ManeuverPanel : DrawerControl, IManeuverPanel
    {
        /// <summary>
        /// Set only by the Orientation setter. GetVisibleHeight and every layout helper read it.
        /// </summary>
        private bool isLandscape;

        #region View controls' properties
        public bool HasGPS
        {
            set
            {
                SetColors(value);
            }
        }

        /// <summary>
        /// Creates a BitmapImage on first use. Uri's != compares values, so assigning an equal URI
        /// does not reload the arrow.
        /// </summary>
        public Uri ImageSourceUri
        {
            set
            {
                if (this.ManeuverArrow.Source == null)
                {
                    this.ManeuverArrow.Source = new BitmapImage();
                }

                BitmapImage bitmapImage = this.ManeuverArrow.Source as BitmapImage;

                if (bitmapImage.UriSource != value)
                {
                    bitmapImage.UriSource = value;
                }
            }
        }

        public string NextDistanceUnit
        {
            set
            {
                if (this.DistanceUnit.Text != value)
                {
                    this.DistanceUnit.Text = value;
                }
            }
        }

        public string NextDistanceValue
        {
            set
            {
                if (this.DistanceNumber.Text != value)
                {
                    this.DistanceNumber.Text = value;
                }
            }
        }

        public string NextStreetName
        {
            set
            {
                if (this.StreetTextBlock.Text != value)
                {
                    this.StreetTextBlock.Text = value;
                    // A new name can change the text width, and that width decides centering in
                    // landscape.
                    AlignStreetBlock();
                }
            }
        }

        public PageOrientation Orientation
        {
            set
            {
                // Stored first, because each of the following steps reads isLandscape.
                this.isLandscape = value.IsLandscape();

                MoveDistanceBlock();
                AlignStreetBlock();
                AlignDistanceText();
                SetFontSizes();
                SetSizes();
            }
        }
        #endregion

        public ManeuverPanel()
        {
            InitializeComponent();

            this.ManipulationStarted += OnManipulationStarted;
            this.ManipulationCompleted += OnManipulationCompleted;
        }

        /// <summary>
        /// In portrait the whole panel counts as visible. In landscape only the StreetBlock's
        /// height counts.
        /// </summary>
        public double GetVisibleHeight()
        {
            if (this.isLandscape == false)
            {
                return this.ActualHeight;
            }

            return this.StreetBlock.ActualHeight;
        }

        protected override double GetTargetOffset(DrawerMenuState state, uint pageNumber)
        {
            // Recorded so that SetSizes can re-apply the FullscreenMap position after a size
            // change.
            this.lastState = state;

            switch (state)
            {
                case DrawerMenuState.Open:
                    {
                        // On any page number above 0 the panel goes to -1000. On page 0 it goes to
                        // -PanelTargetOffset + TopControlHeight; for example, -300 + 80 = -220.
                        return pageNumber > 0 ? -1000 : -PanelTargetOffset + TopControlHeight;
                    }

                case DrawerMenuState.Closed:
                    {
                        return 0;
                    }

                case DrawerMenuState.FullscreenMap:
                default:
                    {
                        // Minus the panel's own height, so its bottom edge sits at the top.
                        return -this.Height;
                    }
            }
        }

        /// <summary>
        /// Foreground is compared against its resource brush on its own. The background brush is
        /// compared only on LeftPanel, and this code always writes LeftPanel, StreetBlock and
        /// DistanceBlock together.
        /// </summary>
        private void SetColors(bool hasGPS)
        {
            string foregroundBrushKey;
            string backgroundBrushKey;

            if (hasGPS)
            {
                foregroundBrushKey = "UI_ManeuverPanel_TextBrush";
                backgroundBrushKey = "UI_ManeuverPanel_BackgroundBrush";
            }
            else
            {
                foregroundBrushKey = "UI_ManeuverPanel_TextBrush_NoGPS";
                backgroundBrushKey = "UI_ManeuverPanel_BackgroundBrush_NoGPS";
            }

            SolidColorBrush foreground = AppResources.Get<SolidColorBrush>(foregroundBrushKey);
            SolidColorBrush background = AppResources.Get<SolidColorBrush>(backgroundBrushKey);

            if (!(this.Foreground as SolidColorBrush).AreEquals(foreground))
            {
                this.Foreground = foreground;
            }

            if (!(LeftPanel.Background as SolidColorBrush).AreEquals(background))
            {
                LeftPanel.Background = background;
                StreetBlock.Background = background;
                DistanceBlock.Background = background;
            }
        }

        /// <summary>
        /// An element can have only one parent, so DistanceBlock is removed from one container
        /// before it is added to the other. The Contains checks make repeated calls do nothing.
        /// </summary>
        private void MoveDistanceBlock()
        {
            if (isLandscape)
            {
                if (this.LayoutRoot.Children.Contains(this.DistanceBlock))
                {
                    this.LayoutRoot.Children.Remove(this.DistanceBlock);
                }

                if (!this.LeftPanelContent.Children.Contains(this.DistanceBlock))
                {
                    this.LeftPanelContent.Children.Add(this.DistanceBlock);
                }
            }
            else
            {
                if (this.LeftPanelContent.Children.Contains(this.DistanceBlock))
                {
                    this.LeftPanelContent.Children.Remove(this.DistanceBlock);
                }

                if (!this.LayoutRoot.Children.Contains(this.DistanceBlock))
                {
                    this.LayoutRoot.Children.Add(this.DistanceBlock);
                }
            }
        }

        private void AlignDistanceText()
        {
            this.DistanceTextBlock.TextAlignment = isLandscape ? TextAlignment.Left : TextAlignment.Right;
        }

        /// <summary>
        /// Portrait always right-aligns the street in column 1. Landscape centers it across columns
        /// 0 and 1 when ActualWidth is 0 or the text is narrower than ActualWidth minus twice
        /// column 0's width. For example, 800 - 2 × 120 = 560, so a 500-wide name is centered and a
        /// 600-wide name is right-aligned in column 1.
        /// </summary>
        private void AlignStreetBlock()
        {
            TextAlignment textAlignment;

            int column;
            int columnSpan;

            if (isLandscape)
            {
                bool isCenterAligment = (this.ActualWidth == 0 || this.StreetTextBlock.ActualWidth < this.ActualWidth - 2 * this.LayoutRoot.ColumnDefinitions[0].ActualWidth);

                if (isCenterAligment)
                {
                    textAlignment = TextAlignment.Center;
                    column = 0;
                    columnSpan = 2;
                }
                else
                {
                    textAlignment = TextAlignment.Right;
                    column = 1;
                    columnSpan = 1;
                }
            }
            else
            {
                textAlignment = TextAlignment.Right;
                column = 1;
                columnSpan = 1;
            }

            this.StreetTextBlock.TextAlignment = textAlignment;

            Grid.SetColumn(this.StreetBlock, column);
            Grid.SetColumnSpan(this.StreetBlock, columnSpan);
        }

        private void SetFontSizes()
        {
            if (isLandscape)
            {
                this.StreetTextBlock.FontSize = AppResources.Get<double>("UI_ManeuverPanel_StreetName_FontSize_Landscape");

                this.DistanceNumber.FontSize = AppResources.Get<double>("UI_ManeuverPanel_DistanceNumber_FontSize_Landscape");
                this.DistanceUnit.FontSize = AppResources.Get<double>("UI_ManeuverPanel_DistanceUnit_FontSize_Landscape");
            }
            else
            {
                this.StreetTextBlock.FontSize = AppResources.Get<double>("UI_ManeuverPanel_StreetName_FontSize_Portrait");

                this.DistanceNumber.FontSize = AppResources.Get<double>("UI_ManeuverPanel_DistanceNumber_FontSize_Portrait");
                this.DistanceUnit.FontSize = AppResources.Get<double>("UI_ManeuverPanel_DistanceUnit_FontSize_Portrait");
            }
        }

        /// <summary>
        /// The arrow uses its Width key for both width and height, and LeftPanel's width uses the
        /// panel Height key. In portrait, the street height of NaN lets it size automatically.
        /// </summary>
        private void SetSizes()
        {
            if (isLandscape)
            {
                this.StreetTextBlock.Height = AppResources.Get<double>("UI_ManeuverPanel_StreetName_Height_Landscape");

                this.ManeuverArrow.Width = AppResources.Get<double>("UI_ManeuverPanel_ManeuverArrow_Width_Landscape");
                this.ManeuverArrow.Height = AppResources.Get<double>("UI_ManeuverPanel_ManeuverArrow_Width_Landscape");

                this.LeftPanel.Width = AppResources.Get<double>("UI_ManeuverPanel_Height_Landscape");
                this.Height = AppResources.Get<double>("UI_ManeuverPanel_Height_Landscape");
            }
            else
            {
                this.StreetTextBlock.Height = double.NaN;

                this.ManeuverArrow.Width = AppResources.Get<double>("UI_ManeuverPanel_ManeuverArrow_Width_Portrait");
                this.ManeuverArrow.Height = AppResources.Get<double>("UI_ManeuverPanel_ManeuverArrow_Width_Portrait");

                this.LeftPanel.Width = AppResources.Get<double>("UI_ManeuverPanel_Height_Portrait");
                this.Height = AppResources.Get<double>("UI_ManeuverPanel_Height_Portrait");
            }

            // After Height changes, a panel in the FullscreenMap state is moved again with
            // Move(lastState, 0), and GetTargetOffset gives -Height for that state.
            if (lastState == DrawerMenuState.FullscreenMap)
            {
                Move(lastState, 0);
            }
        }

        /// <summary>
        /// Starts as Closed until GetTargetOffset first records a state.
        /// </summary>
        DrawerMenuState lastState = DrawerMenuState.Closed;

        void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // The panel dims while a touch manipulation is in progress, and
            // OnManipulationCompleted restores full opacity.
            this.Opacity = 0.7;
        }

        void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.Opacity = 1;
        }

        /// <summary>
        /// Passes the interface's Tap subscriptions through to the base control's Tap event.
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> IManeuverPanel.Tap
        {
            add
            {
                base.Tap += value;
            }
            remove
            {
                base.Tap -= value;
            }
        }

    }
}
