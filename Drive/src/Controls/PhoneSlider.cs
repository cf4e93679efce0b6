using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Drive.FrameworkExtensions;

namespace Drive.Controls
{
    /// <summary>
    /// Provides an improved UID on the Phone Slider control, including a fixed size on the handle.
    /// </summary>
    public class PhoneSlider : System.Windows.Controls.Slider
    {
        /// <summary>
        /// Guards against re-entry while the value is reset and restored after a resize.
        /// </summary>
        private bool revalidatingValue = false;
        /// <summary>
        /// Instantiates a default instance of <c>PhoneSlider</c>.
        /// </summary>
        public PhoneSlider()
        {
            this.SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DependencyObject root = GetTemplateChild("HorizontalTemplate");
            // Depends on the thumb being the third child of the horizontal template root; another
            // template breaks this cast.
            DependencyObject thumb = VisualTreeHelper.GetChild(root, 2);
            (thumb as FrameworkElement).Width = 25;
        }

        public void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!revalidatingValue)
            {
                revalidatingValue = true;
                double oldValue = Value;
                // Setting Minimum and restoring the old value later makes the slider redraw the
                // thumb for the new width.
                Value = Minimum;
                RevalidateValue(oldValue);
            }
        }

        private void RevalidateValue(double valueToValidate)
        {
            // Restores the value after the current layout pass; further resizes are ignored until
            // this runs.
            Deferred.Execute(() =>
                {
                    revalidatingValue = false;
                    Value = valueToValidate;
                });
        }
    }
}
