/*
 * Turns one icon prefix into a pair of icon names for a radio button. Setting IconPrefix runs
 * OnIconChanged, which fills both IconOn and IconOff from the two name templates. The constructor
 * loads the control's XAML and then applies a style taken from that control's own resources.
 */
using System.Windows;
using System.Windows.Controls;
using CydeNo.UIProcess;

namespace CydeNo.UIComponents
{
    public partial class IconRadioButton : RadioButton
    {
        /// <summary>
        /// Both templates hold a {0} slot that OnIconChanged fills through Template with the new
        /// prefix, so one prefix gives a matching pair of names that differ only in the suffix.
        /// </summary>
        private const string IconOnTemplate = "{0}_on.png";
        private const string IconIdleTemplate = "{0}_idle.png";

        /// <summary>
        /// Any change here overwrites IconOn and IconOff. A value set on them directly lasts only
        /// until the prefix changes again.
        /// </summary>
        public static readonly DependencyProperty IconPrefixProperty = DependencyProperty.Register(
            "IconPrefix",
            typeof(string),
            typeof(IconRadioButton),
            new PropertyMetadata(OnIconChanged));

        public static readonly DependencyProperty IconOnProperty = DependencyProperty.Register(
            "IconOn",
            typeof(string),
            typeof(IconRadioButton),
            new PropertyMetadata(OnIconOnOffChanged));

        public static readonly DependencyProperty IconOffProperty = DependencyProperty.Register(
            "IconOff",
            typeof(string),
            typeof(IconRadioButton),
            new PropertyMetadata(OnIconOnOffChanged));

        public IconRadioButton()
        {
            InitializeComponent();
            // The style is looked up in this control's Resources, which InitializeComponent fills,
            // so this line must come after it.
            Style = (Style)Resources["IconButtonStyle"];
        }

        public string IconPrefix
        {
            get { return (string)GetValue(IconPrefixProperty); }
            set { SetValue(IconPrefixProperty, value); }
        }

        public string IconOff
        {
            get { return (string)GetValue(IconOffProperty); }
            set { SetValue(IconOffProperty, value); }
        }

        public string IconOn
        {
            get { return (string)GetValue(IconOnProperty); }
            set { SetValue(IconOnProperty, value); }
        }

        private static void OnIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var rb = sender as IconRadioButton;
            if (rb != null)
            {
                // NewValue is the prefix that was just set.
                rb.IconOn = IconOnTemplate.Template(args.NewValue.ToString());
                rb.IconOff = IconIdleTemplate.Template(args.NewValue.ToString());
            }
        }

        private static void OnIconOnOffChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
