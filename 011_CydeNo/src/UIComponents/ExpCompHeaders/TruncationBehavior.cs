using CydeNo.Services;
using CydeNo.UIProcess.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace CydeNo.UIComponents.ExpCompHeaders 
{ 
    /// <summary>
    /// Writes shortened versions of Text and SubText into DisplayText and DisplaySubText. Attached
    /// properties bound to Text and SubText on the control send each change through the callbacks
    /// below.
    /// </summary>
    public class TruncationBehavior : Behavior<ExpCompHeaderControl>
    {
        public struct TruncateArgs
        {
            public TextBlock Block;
            public Size AvailableSize;
        }

        public static readonly DependencyProperty TruncatedTextProperty =
           DependencyProperty.RegisterAttached("TruncatedText", typeof(string), typeof(TruncationBehavior), new PropertyMetadata(OnTextChanged));

        public static readonly DependencyProperty TruncatedSubTextProperty =
            DependencyProperty.RegisterAttached("TruncatedSubText", typeof(string), typeof(TruncationBehavior), new PropertyMetadata(OnSubTextChanged));

        /// <summary>
        /// The static callbacks use the most recently attached instance, not the behavior that
        /// belongs to the sender.
        /// </summary>
        private static TruncationBehavior current;

        private TextTruncationConverter textTruncation;

        public string TruncatedText
        {
            get { return (string)GetValue(TruncatedTextProperty); }
            set { SetValue(TruncatedTextProperty, value); }
        }

        public string TruncatedSubText
        {
            get { return (string)GetValue(TruncatedSubTextProperty); }
            set { SetValue(TruncatedSubTextProperty, value); }
        }

        /// <summary>
        /// The OnTextChanged method.
        /// </summary>
        /// <param name="sender">sender argument of type DependencyObject</param>
        /// <param name="args">args argument of type DependencyPropertyChangedEventArgs</param>
        protected static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl headerControl = (ExpCompHeaderControl) sender;

            if (headerControl != null)
            {
                // The sender is the header control itself, because the attached properties are
                // bound on AssociatedObject.
                headerControl.DisplayText = current.GetUpdatedDisplayText(headerControl.Text, current.AssociatedObject.TextLine1);
            }
        }

        /// <summary>
        /// The OnSubTextChanged method.
        /// </summary>
        /// <param name="sender">sender argument of type DependencyObject</param>
        /// <param name="args">args argument of type DependencyPropertyChangedEventArgs</param>
        protected static void OnSubTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl headerControl = (ExpCompHeaderControl) sender;

            if (headerControl != null)
            {
                headerControl.DisplaySubText = current.GetUpdatedDisplayText(headerControl.SubText, current.AssociatedObject.TextLine2);
            }
        }

        /// <summary>
        /// Called after the behavior is attached.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Wait until the control is loaded before truncating the texts
            // else we can't calculate the size availability
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;

            SetBindings(TruncatedTextProperty, "Text");
            SetBindings(TruncatedSubTextProperty, "SubText");

            current = this;

            textTruncation = new TextTruncationConverter();
        }

        /// <summary>
        /// Called when the behavior is being detached.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Detaching restores the untruncated texts so nothing stays cut short.
            AssociatedObject.DisplayText = AssociatedObject.Text;
            AssociatedObject.DisplaySubText = AssociatedObject.SubText;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Runs once per attach; after loading, changes arrive through the property callbacks.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            UpdateAllTextTruncations();
        }

        private void UpdateAllTextTruncations()
        {
            // Empty or null texts are skipped, so the display text keeps its current value.
            if (!string.IsNullOrEmpty(AssociatedObject.Text))
            {
                AssociatedObject.DisplayText = GetUpdatedDisplayText(AssociatedObject.Text, AssociatedObject.TextLine1);
            }

            if (!string.IsNullOrEmpty(AssociatedObject.SubText))
            {
                AssociatedObject.DisplaySubText = GetUpdatedDisplayText(AssociatedObject.SubText, AssociatedObject.TextLine2);
            }
        }

        private string GetUpdatedDisplayText(string untruncatedString, TextBlock textblock)
        {
            // With truncation off or template parts missing, the text comes back unchanged. The
            // size used is the panel's RenderSize, which stays zero until layout has run; that is
            // why the first pass waits for Loaded.
            if (AssociatedObject.TruncateTexts && textblock != null && AssociatedObject.TextPanel != null)
            {
                TruncateArgs args = new TruncateArgs { Block = textblock, AvailableSize = AssociatedObject.TextPanel.RenderSize };

                return textTruncation.Convert(untruncatedString, typeof(string), args, null) as string;
            }

            return untruncatedString;
        }

        private void SetBindings(DependencyProperty property, string path)
        {
            var binding = new System.Windows.Data.Binding(path);
            binding.Source = AssociatedObject;
            AssociatedObject.SetBinding(property, binding);
        }
    }
}
