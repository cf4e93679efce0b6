/*
 * A collapsible button that shows a direction arrow, a distance and a unit, slides in and out
 * horizontally, and restyles itself for day or night and for location state. Its setters write
 * straight into named XAML elements. HasGps and IsLocationEnabled both store a flag and then call
 * UpdateArrowImage, which shows the active arrow only when both flags are true. SlideIn and
 * SlideOut record the wanted on-screen state before calling Slide, and Slide either runs the
 * storyboard or, for a zero duration, applies the final Visibility at once. The image and brush
 * helpers write only when the new value differs from the current one.
 */
using System;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Drive.Controls
{
    public partial class BackToMyPosition : UserControl, IBackToMyPosition
    {
        /// <summary>
        /// The state that the last SlideIn or SlideOut asked for. CompleteAnimation turns it into
        /// Visibility, so it must be set before Slide runs, including on the zero-duration path.
        /// </summary>
        private bool onScreen;

        /// <summary>
        /// A delay used only for sliding in (200 ms from the constructor). SlideOut passes null, so
        /// it starts at once.
        /// </summary>
        private readonly TimeSpan? slideInBeginTime;

        /// <summary>
        /// The public setters are write-only, so these cached flags are what UpdateArrowImage and
        /// the press handler read later.
        /// </summary>
        private bool hasGps;
        private bool isLocationEnabled;
        private bool isDayMode;

        #region View controls' properties
        public bool HasGps
        {
            set
            {
                this.hasGps = value;
                this.UpdateArrowImage();
            }
        }

        public bool IsLocationEnabled
        {
            set
            {
                this.isLocationEnabled = value;

                // Enabling shows the background, the text background and the circle outline.
                // Disabling hides them and resets the rotation to 0.
                if (value)
                {
                    SetVisibility(this.BgFill, Visibility.Visible);
                    SetVisibility(this.TextBackground, Visibility.Visible);
                    SetVisibility(this.CircleOutlineImage, Visibility.Visible);
                }
                else
                {
                    this.Angle = 0;
                    SetVisibility(this.BgFill, Visibility.Collapsed);
                    SetVisibility(this.TextBackground, Visibility.Collapsed);
                    SetVisibility(this.CircleOutlineImage, Visibility.Collapsed);
                }

                // Runs after the flag is stored, because the arrow choice depends on both
                // isLocationEnabled and hasGps.
                this.UpdateArrowImage();
            }
        }

        public bool IsDayMode
        {
            set
            {
                this.isDayMode = value;

                if (value)
                {
                    // The resource color is copied into the current Background and Foreground
                    // brushes, so the brush objects stay the same and only their Color changes.
                    SetSolidColorBrush(this.Background as SolidColorBrush, "UI_BackToMyPosition_TextBackground_Day");

                    SetSolidColorBrush(this.Foreground as SolidColorBrush, "UI_BackToMyPosition_TextForeground_Day");

                    SetImageSource(this.CircleOutlineImage, "/Assets/Images/RichMap/circle_day.png");
                    SetImageSource(this.BgFill, "/Assets/Images/RichMap/backto_pos_bg_day.png");
                }
                else
                {
                    SetSolidColorBrush(this.Background as SolidColorBrush, "UI_BackToMyPosition_TextBackground_Night");

                    SetSolidColorBrush(this.Foreground as SolidColorBrush, "UI_BackToMyPosition_TextForeground_Night");

                    SetImageSource(this.CircleOutlineImage, "/Assets/Images/RichMap/circle_night.png");
                    SetImageSource(this.BgFill, "/Assets/Images/RichMap/backto_pos_bg_night.png");
                }
            }
        }

        public double Angle
        {
            set
            {
                // Rotates the plane projection about its Z axis, measured in degrees.
                this.AngleProjection.RotationZ = value;
            }
        }

        public string Distance
        {
            set
            {
                this.DistanceTextBlock.Text = value;
            }
        }

        public string Unit
        {
            set
            {
                this.UnitTextBlock.Text = value;
            }
        }
        #endregion

        public BackToMyPosition()
        {
            InitializeComponent();

            this.slideInBeginTime = TimeSpan.FromMilliseconds(200);

            this.ManipulationStarted += OnManipulationStarted;
            this.ManipulationCompleted += OnManipulationCompleted;
        }

        public void SlideIn(double duration)
        {
            this.onScreen = true;

            // Slides from -200 to 0. SlideOut runs the reverse, 0 to -200, with no begin delay.
            double from = -200.0;
            double to = 0.0;

            this.Slide(from, to, this.slideInBeginTime, duration);
        }

        public void SlideOut(double duration)
        {
            this.onScreen = false;

            double from = 0.0;
            double to = -200.0;

            this.Slide(from, to, null, duration);
        }

        void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // The pressed color depends on the day or night mode. Release always restores the same
            // single key, whatever the mode.
            string brushKey = this.isDayMode ? "UI_BackToMyPosition_CircleBackground_Pressed_Day" : "UI_BackToMyPosition_CircleBackground_Pressed_Night";

            SetSolidColorBrush(this.CircleFill.Fill as SolidColorBrush, brushKey);
        }

        void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            SetSolidColorBrush(this.CircleFill.Fill as SolidColorBrush, "UI_BackToMyPosition_CircleBackground");
        }

        private void OnSlideStoryboardCompleted(object sender, EventArgs e)
        {
            (sender as Storyboard).Stop();

            // The storyboard is stopped first, and then Visibility is set to match onScreen.
            this.CompleteAnimation();
        }

        private void Slide(double from, double to, TimeSpan? beginTime, double duration)
        {
            // An exact zero skips animation. For example, SlideOut(0) collapses the control at
            // once, and SlideIn(0) shows it at once.
            if (duration == 0)
            {
                this.CompleteAnimation();
            }
            else
            {
                // The duration is given in milliseconds. Visibility is not changed here and is
                // only applied when the slide completes.
                this.SlideXAnimation.Duration = TimeSpan.FromMilliseconds(duration);
                this.SlideXAnimation.From = from;
                this.SlideXAnimation.To = to;
                this.SlideStoryboard.BeginTime = beginTime;

                this.SlideStoryboard.Begin();
            }
        }

        private void CompleteAnimation()
        {
            this.Visibility = this.onScreen ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateArrowImage()
        {
            // Both flags must be true. For example, location enabled without GPS still gives the
            // inactive arrow.
            string arrowUri = this.isLocationEnabled && this.hasGps ? "/Assets/Images/RichMap/position_arrow.png" : "/Assets/Images/RichMap/position_arrow_inactive.png";

            SetImageSource(this.ArrowImage, arrowUri);
        }

        /// <summary>
        /// Reuses the BitmapImage already on the Image and creates one only if Source is not a
        /// BitmapImage. It assigns UriSource only when the URI text differs, so repeating the same
        /// URI does not reload the image.
        /// </summary>
        private static void SetImageSource(Image image, string uri)
        {
            BitmapImage bitmapImage = image.Source as BitmapImage;

            if (bitmapImage == null)
            {
                bitmapImage = new BitmapImage();
                image.Source = bitmapImage;
            }

            if (bitmapImage.UriSource == null || bitmapImage.UriSource.ToString() != uri)
            {
                bitmapImage.UriSource = new Uri(uri, UriKind.Relative);
            }
        }

        private static void SetVisibility(UIElement uiElement, Visibility visibility)
        {
            if (uiElement.Visibility != visibility)
            {
                uiElement.Visibility = visibility;
            }
        }

        /// <summary>
        /// Looks up the named resource brush and copies its Color into the given brush, but only
        /// when AreEquals reports that the two differ.
        /// </summary>
        private static void SetSolidColorBrush(SolidColorBrush solidColorBrush, string brushKey)
        {
            SolidColorBrush brush = AppResources.Get<SolidColorBrush>(brushKey);

            if (!solidColorBrush.AreEquals(brush))
            {
                solidColorBrush.Color = brush.Color;
            }
        }

        /// <summary>
        /// Passes the interface's Tap subscriptions through to the control's own Tap event.
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> IBackToMyPosition.Tap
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
