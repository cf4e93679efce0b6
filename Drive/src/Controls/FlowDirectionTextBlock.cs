/*
 * Hosts a templated TextBlock named PART_TextBlock and places it according to the text's reading
 * direction. Inlines added before the template is applied are held in a temporary Span and moved
 * into the TextBlock in OnApplyTemplate. After that, every size change recomputes the inner
 * TextBlock's HorizontalAlignment. When the text is wider than the control and its direction, as
 * judged by TextDirectionHelper, differs from the control's FlowDirection, the TextBlock is pinned
 * left or right; otherwise it takes the control's own alignment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using Drive.Utils;

namespace Drive.Controls
{
    /// <summary>
    /// TextBlock that will do flow direction handling.
    /// </summary>
    [ContentProperty("Inlines")]
    public class FlowDirectionTextBlock : ContentControl
    {
        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register(
                   "Text",
                   typeof(string),
                   typeof(FlowDirectionTextBlock),
                   null
           );

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public static readonly DependencyProperty TextWrappingProperty =
          DependencyProperty.Register(
                  "TextWrapping",
                  typeof(TextWrapping),
                  typeof(FlowDirectionTextBlock),
                  null
          );

        public TextWrapping TextWrapping
        {
            get
            {
                return (TextWrapping)GetValue(TextWrappingProperty);
            }
            set
            {
                SetValue(TextWrappingProperty, value);
            }
        }

        public static readonly DependencyProperty StyleProperty =
          DependencyProperty.Register(
                  "Style",
                  typeof(Style),
                  typeof(FlowDirectionTextBlock),
                  null
          );

        public Style Style
        {
            get
            {
                return (Style)GetValue(StyleProperty);
            }
            set
            {
                SetValue(StyleProperty, value);
            }
        }

        /// <summary>
        /// Until the template supplies the TextBlock, callers get the collection of a Span created
        /// on first access. Afterwards they get the TextBlock's own collection, so the same
        /// property works before and after templating.
        /// </summary>
        public InlineCollection Inlines
        {
            get
            {
                if (textBlock != null)
                {
                    return textBlock.Inlines;
                }
                else
                {
                    if (tempInlineHolder == null)
                    {
                        tempInlineHolder = new Span();
                    }
                    return tempInlineHolder.Inlines;
                }
            }
        }

        private TextBlock textBlock;
        /// <summary>
        /// Holds inlines added before the template is applied; it is set back to null once its
        /// contents have been moved.
        /// </summary>
        private Span tempInlineHolder;

        public FlowDirectionTextBlock()
        {
            DefaultStyleKey = typeof(FlowDirectionTextBlock);
            // Wrapping is the default unless a caller overrides it.
            TextWrapping = TextWrapping.Wrap;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBlock = GetTemplateChild("PART_TextBlock") as TextBlock;
            if (tempInlineHolder != null)
            {
                CopyInline();
                // Later calls to Inlines return the TextBlock's collection, so the buffer is no
                // longer needed.
                tempInlineHolder = null;
            }

            // Alignment depends on the measured widths, so it is recomputed whenever this control
            // is resized.
            SizeChanged += OnSizeChanged;
        }

        private void CopyInline()
        {
            if (tempInlineHolder.Inlines.Count > 0)
            {
                // The inlines are copied to an array and the Span is cleared before any are added,
                // because an inline can belong to only one collection at a time.
                Inline[] tempInlines = new Inline[tempInlineHolder.Inlines.Count];
                tempInlineHolder.Inlines.CopyTo(tempInlines, 0);
                tempInlineHolder.Inlines.Clear();

                foreach (Inline inline in tempInlines)
                {
                    textBlock.Inlines.Add(inline);
                }
            }
        }

        private bool IsOverflowing()
        {
            // True when the inner TextBlock is measured wider than this control.
            return textBlock.ActualWidth > ActualWidth;
        }

        private bool IsRightToLeft(string text)
        {
            return TextDirectionHelper.IsRightToLeft(text);
        }

        private void AdjustAlignment()
        {
            // Starts from the control's own alignment. Example: with FlowDirection LeftToRight and
            // overflowing right-to-left text, the TextBlock becomes Left; with RightToLeft and
            // overflowing left-to-right text, it becomes Right.
            HorizontalAlignment newAlignment = this.HorizontalAlignment;
            if (IsOverflowing())
            {
                if (FlowDirection == FlowDirection.LeftToRight)
                {
                    if (IsRightToLeft(textBlock.Text))
                    {
                        newAlignment = System.Windows.HorizontalAlignment.Left;
                    }
                }
                else if (FlowDirection == FlowDirection.RightToLeft)
                {
                    if (!IsRightToLeft(textBlock.Text))
                    {
                        newAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                }
            }

            // The property is written only when the computed value differs from the current one.
            if (textBlock.HorizontalAlignment != newAlignment)
            {
                textBlock.HorizontalAlignment = newAlignment;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustAlignment();
        }
    }
}
