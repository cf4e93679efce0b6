namespace CydeNo.OneWorld.Venue.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// FilteredTextBlock control is used to render a text which
    /// can be filtered on the base of the individual characters.
    /// </summary>
    public partial class FilteredTextBlock : UserControl
    {
        /// <summary>
        /// Text property definition.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FilteredTextBlock),
            new PropertyMetadata(TextChenged));

        /// <summary>
        /// Filter property definition.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(string), typeof(FilteredTextBlock),
            new PropertyMetadata(TextChenged));

        /// <summary>
        /// TextBlockStyle property definition.
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(FilteredTextBlock),
            new PropertyMetadata(UpdateTextStyle));

        /// <summary>
        /// Initializes a new instance of the <see cref="FilteredTextBlock" /> class.
        /// </summary>
        public FilteredTextBlock()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the filter text used to highlight the characters of displayed Text.
        /// </summary>
        public string Filter
        {
            get
            {
                return (string)this.GetValue(FilterProperty);
            }

            set
            {
                this.SetValue(FilterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the style of the text
        /// </summary>
        public Style TextBlockStyle
        {
            get
            {
                return (Style)this.GetValue(TextBlockStyleProperty);
            }

            set
            {
                this.SetValue(TextBlockStyleProperty, value);
            }
        }

        /// <summary>
        /// Text changed event handler.
        /// </summary>
        /// <param name="d">TextBlock instance.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs instance.</param>
        private static void TextChenged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as FilteredTextBlock;
            if (self != null)
            {
                UpdateTextBlock(self);
            }
        }

        /// <summary>
        /// Updates the TextBlock using filter.
        /// </summary>
        /// <param name="control">FilteredTextBlock instance.</param>
        private static void UpdateTextBlock(FilteredTextBlock control)
        {
            // With no usable filter or text, the raw Text is shown without highlighting.
            if (String.IsNullOrWhiteSpace(control.Filter) || String.IsNullOrWhiteSpace(control.Text))
            {
                control.TextBlock.Text = control.Text;
                return;
            }

            // Matching is done on lowercased copies, but the displayed pieces are cut from the
            // original Text, so its casing is kept.
            string text = control.Text.ToLowerInvariant();
            string filter = control.Filter.ToLowerInvariant().Trim();
            InlineCollection inlines = control.TextBlock.Inlines;

            // StringSplitOptions.None keeps empty pieces, so the pieces and matches alternate and
            // the indexes stay aligned. For example, "Cafe" with filter "a" splits into
            // ["c","fe"], which renders as "C", a highlighted "a", then "fe".
            string[] splitted = text.Split(new[] { filter }, StringSplitOptions.None);

            inlines.Clear();

            int index = 0;
            foreach (var item in splitted)
            {
                inlines.Add(new Run
                            {
                                Text = control.Text.Substring(index, item.Length)
                            });

                index += item.Length;
                // After the last piece the index equals the text length, so no highlight follows
                // it.
                if (index < text.Length)
                {
                    inlines.Add(new Run
                                {
                                    Text = control.Text.Substring(index, filter.Length),
                                    Foreground = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"]
                                });

                    index += filter.Length;
                }
            }
        }

        /// <summary>
        /// Updates the Style of the text.
        /// </summary>
        /// <param name="d">TextBlock instance.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs instance.</param>
        private static void UpdateTextStyle(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null or non-Style value is ignored, so the previous style stays on the inner
            // TextBlock.
            if (d is FilteredTextBlock && e.NewValue is Style)
            {
                // Only styles targeting TextBlock are applied. Any other TargetType is ignored.
                if (((Style)e.NewValue).TargetType == typeof(TextBlock))
                {
                    ((FilteredTextBlock)d).TextBlock.Style = (Style)e.NewValue;
                }
            }
        }
    }
}
