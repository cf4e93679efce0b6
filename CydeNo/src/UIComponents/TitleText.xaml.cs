/*
 * Displays a title in an inner TextBlock whose text and style follow this control's own Text and
 * Style properties. The default style comes from the theme's extra-extra-large font size and
 * semi-light font family.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CydeNo.UIComponents
{
    public partial class TitleText
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (TitleText), new PropertyMetadata(null));

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The default Style is built once, when the type's static fields initialize, and every
        /// TitleText that sets no style of its own shares that one instance.
        /// </summary>
        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(TitleText),
                                        new PropertyMetadata(GetDefaultTitleStyle()));

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        /// <summary>
        /// Reads theme resources from Application.Current, so the application and both resources
        /// must exist before TitleText is first used. The font size is unboxed as a double.
        /// </summary>
        private static Style GetDefaultTitleStyle()
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter
            {
                Property = TextBlock.FontSizeProperty,
                Value = (double)Application.Current.Resources["PhoneFontSizeExtraExtraLarge"]
            });
            style.Setters.Add(new Setter
            {
                Property = TextBlock.FontFamilyProperty,
                Value = Application.Current.Resources["PhoneFontFamilySemiLight"]
            });

            return style;
        }

        public TitleText()
        {
            InitializeComponent();
            SetTextBlockBindings();
        }

        private void SetTextBlockBindings()
        {
            // Source is set to this control, so both bindings ignore the DataContext and follow
            // Text and Style as they change.
            TitleTextBlock.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            TitleTextBlock.SetBinding(TextBlock.StyleProperty, new Binding("Style") { Source = this });
        }
    }
}
