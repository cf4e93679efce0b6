/*
 * A checkbox list item that carries an image, a title and a subtitle as dependency properties and
 * keeps a toggle switch in its template showing the same checked state. After the template is
 * applied, the switch part is looked up once; each user toggle then copies IsChecked onto it, and
 * UpdateToggle does the same on demand. Create builds an item from a title and a relative image
 * path.
 */
#region Using Directives
using Drive.Controls.Toolkit;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
#endregion

namespace Drive.Controls
{
    [TemplatePart(Name = "PART_ToggleSwitch", Type = typeof(CheckBoxListItem))]
    public class CheckBoxListItem : CheckBox
    {
        /// <summary>
        /// With null metadata, the default is null and no change callback runs, which holds for all
        /// three properties.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource",
                                        typeof(ImageSource),
                                        typeof(CheckBoxListItem),
                                        null);

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
                                        typeof(string),
                                        typeof(CheckBoxListItem),
                                        null);

        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register("SubTitle",
                                        typeof(string),
                                        typeof(CheckBoxListItem),
                                        null);

        private const string switchPart = "PART_ToggleSwitch";

        /// <summary>
        /// Stays null until OnApplyTemplate finds a ToggleSwitch part, or if the template has none;
        /// every use checks for null.
        /// </summary>
        private ToggleSwitch toggelSwitch;

        public ImageSource ImageSource
        {
            get 
            {
                return GetValue(ImageSourceProperty) as ImageSource;
            }
            set 
            {
                SetValue(ImageSourceProperty, value); 
            }
        }

        public string Title
        {
            get 
            {
                return (string)GetValue(TitleProperty); 
            }
            set 
            {
                SetValue(TitleProperty, value); 
            }
        }

        public string SubTitle
        {
            get 
            {
                return (string)GetValue(SubTitleProperty);
            }
            set 
            {
                SetValue(SubTitleProperty, value);
            }
        }

        public CheckBoxListItem()
        {
            // Points the control at the implicit style keyed by its own type, which supplies the
            // template holding the switch part.
            this.DefaultStyleKey = typeof(CheckBoxListItem);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.toggelSwitch = GetTemplateChild(switchPart) as ToggleSwitch;
        }

        protected override void OnToggle()
        {
            // The base call flips IsChecked first, so the switch receives the new value, including
            // null for an indeterminate state.
            base.OnToggle();
            if (this.toggelSwitch != null)
            {
                this.toggelSwitch.IsChecked = this.IsChecked;
            }
        }

        /// <summary>
        /// OnToggle runs only on user toggles, so after setting IsChecked in code, call this to
        /// resync the switch.
        /// </summary>
        public void UpdateToggle()
        {
            if (this.toggelSwitch != null)
            {
                this.toggelSwitch.IsChecked = this.IsChecked;
            }
        }

        public static CheckBoxListItem Create(string title, string imagePath)
        {
            return new CheckBoxListItem()
            {
                ImageSource = new BitmapImage(new Uri(imagePath, UriKind.Relative)),
                Title = title
            };
        }
    }
}
