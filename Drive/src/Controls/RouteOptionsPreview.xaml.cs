/*
 * A route options preview strip. Each avoidance option has an icon that is switched between an
 * active image and an inactive image. The background darkens while pressed, and the strip slides
 * in and out with a vertical translate animation. The stored orientation flag picks the slide
 * offsets, so call SetOrientation before SlideIn or SlideOut, or the portrait offsets are used.
 * SlideOut clears the onScreen flag so that the storyboard's completion handler collapses the
 * control; SlideIn sets the flag so the control stays shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;

namespace Drive.Controls
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class RouteOptionsPreview : UserControl, IRouteOptionsPreview
    {
        private const string ICONS_FOLDER = "/Assets/Images/RouteOptions/PreviewIcons/";

        private bool isLandscape = false;
        private bool onScreen = false;

        public RouteOptionsPreview()
        {
            this.InitializeComponent();
            // Starts as shown, so a slide that completes before any SlideOut does not collapse the
            // control.
            this.onScreen = true;
        }

        private ImageSource GetImage(string iconName, bool active)
        {
            // For example, GetImage("ferries", false) builds
            // "/Assets/Images/RouteOptions/PreviewIcons/ferries_inactive.png", and the active form
            // has no suffix.
            var imageUrl = ICONS_FOLDER + iconName + (active ? "" : "_inactive") + ".png";
            return new BitmapImage(new Uri(imageUrl, UriKind.Relative));
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed look is full opacity on a dark gray; release and leave both restore it.
            this.BackgroundBorder.Opacity = 1;
            this.BackgroundBorder.Background = new SolidColorBrush(Color.FromArgb(255, 90, 90, 90));
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.BackgroundBorder.Opacity = 0.8;
            this.BackgroundBorder.Background = new SolidColorBrush(Colors.White);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the same look as release, so dragging off while pressed does not leave the
            // strip dark.
            this.BackgroundBorder.Opacity = 0.8;
            this.BackgroundBorder.Background = new SolidColorBrush(Colors.White);
        }

        public void SetHighwaysState(bool enabled)
        {
            this.HighwayIcon.Source = this.GetImage("highways", enabled);
        }

        public void SetTollroadsState(bool enabled)
        {
            this.TollroadsIcon.Source = this.GetImage("tollroads", enabled);
        }

        public void SetFerriesState(bool enabled)
        {
            this.FerriesIcon.Source = this.GetImage("ferries", enabled);
        }

        public void SetTunnelsState(bool enabled)
        {
            this.TunnelsIcon.Source = this.GetImage("tunnels", enabled);
        }

        public void SetUnpavedRoadsState(bool enabled)
        {
            this.UnpavedRoadsIcon.Source = this.GetImage("unpaved_road", enabled);
        }

        public void SetRailFerriesState(bool enabled)
        {
            // The asset name here differs from the method name; renaming the image files must keep
            // this string in step.
            this.RailFerriesIcon.Source = this.GetImage("motorails", enabled);
        }

        public void SetOrientation(bool isLandscape)
        {
            this.isLandscape = isLandscape;
            // In landscape the divider sits on the bottom edge and the strip slides from above; in
            // portrait the divider is on the top and the strip slides from below.
            if (isLandscape)
            {
                this.GrayBorder.BorderThickness = new Thickness(0, 0, 0, 1);
            }
            else
            {
                this.GrayBorder.BorderThickness = new Thickness(0, 1, 0, 0);
            }
        }

        public void SetVisibile(bool visible)
        {
            // Enabled state follows visibility, so a hidden strip cannot take input.
            this.IsEnabled = visible;
            this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SlideIn(double duration)
        {
            // Shows the strip only if it is still enabled, so a strip hidden through
            // SetVisibile(false) stays collapsed.
            this.SetVisibile(IsEnabled);
            double fromY, toY;
            if (this.isLandscape)
            {
                fromY = -this.Height;
                toY = 0;
            }
            else
            {
                // It starts below by its own height plus the portrait contents height. For
                // example, a Height of 80 and a resource of 200 gives a slide from 280 to 0.
                fromY = this.Height + AppResources.Get<double>("UI_Preview_Contents_Portrait_Height");
                toY = 0;
            }

            // Set before animating, so that the completion handler leaves the strip visible.
            this.onScreen = true;
            this.Animate(duration, fromY, toY);
        }

        public void SlideOut(double duration)
        {
            double toY, fromY;
            if (this.isLandscape)
            {
                fromY = 0;
                toY = -this.Height;
            }
            else
            {
                fromY = 0;
                toY = this.Height + AppResources.Get<double>("UI_Preview_Contents_Portrait_Height");
            }

            this.onScreen = false;
            this.Animate(duration, fromY, toY);
        }

        private void Animate(double duration, double from, double to)
        {
            // Stops any running slide first, so a new call replaces it instead of fighting it.
            this.SlideStoryboard.Stop();
            this.SlideYAnimation.From = from;
            this.SlideYAnimation.To = to;
            this.SlideYAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            this.SlideStoryboard.Begin();
        }

        private void OnSlideCompleted(object sender, EventArgs e)
        {
            if (!this.onScreen)
            {
                this.Visibility = Visibility.Collapsed;
            }
            var transform = this.RenderTransform as TranslateTransform;
            // Copies the animated Y into a local value before the storyboard is stopped, so the
            // strip keeps its final position instead of snapping back.
            transform.Y = transform.Y;
            (sender as Storyboard).Stop();
        }
    }
}
