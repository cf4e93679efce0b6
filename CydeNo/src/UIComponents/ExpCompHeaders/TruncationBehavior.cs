/*
 * Keeps a header control's DisplayText and DisplaySubText as truncated copies of its Text and
 * SubText while attached. On attach it binds two attached properties on the control to Text and
 * SubText. Each change to either then runs a static callback that finds the behavior among the
 * control's Interaction behaviors and recomputes the matching display string. The first pass waits
 * for the control's Loaded event, because the available size comes from the text panel's
 * RenderSize. Detaching clears both attached properties and copies the untruncated texts back.
 */
using CydeNo.Services;
using CydeNo.UIProcess.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace CydeNo.UIComponents.ExpCompHeaders 
{ 
    public class TruncationBehavior : Behavior<ExpCompHeaderControl>
    {
        /// <summary>
        /// Passed as the converter parameter, so the converter gets both the target text block and
        /// the space the text must fit in.
        /// </summary>
        public struct TruncateArgs
        {
            public TextBlock Block;
            public Size AvailableSize;
        }

        /// <summary>
        /// Bound on the associated control to its Text property; the callback ignores the new value
        /// and recomputes from Text itself.
        /// </summary>
        public static readonly DependencyProperty TruncatedTextProperty =
           DependencyProperty.RegisterAttached("TruncatedText", typeof(string), typeof(TruncationBehavior), new PropertyMetadata(OnTextChanged));

        /// <summary>
        /// Same role as TruncatedTextProperty, but bound to SubText and driving DisplaySubText
        /// through TextLine2.
        /// </summary>
        public static readonly DependencyProperty TruncatedSubTextProperty =
            DependencyProperty.RegisterAttached("TruncatedSubText", typeof(string), typeof(TruncationBehavior), new PropertyMetadata(OnSubTextChanged));

        /// <summary>
        /// The most recently attached instance; the static callbacks look up the behavior that
        /// belongs to the sender instead.
        /// </summary>
        private static TruncationBehavior current;

        /// <summary>
        /// Created anew on each attach and used only by GetUpdatedDisplayText.
        /// </summary>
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
            // If no attached TruncationBehavior is found in the control's behaviors, the change is
            // ignored and DisplayText keeps its last value.
            TruncationBehavior behavior = headerControl != null ? FindBehavior(headerControl) : null;

            if (headerControl != null && behavior != null)
            {
                headerControl.DisplayText = behavior.GetUpdatedDisplayText(headerControl.Text, behavior.AssociatedObject.TextLine1);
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
            TruncationBehavior behavior = headerControl != null ? FindBehavior(headerControl) : null;

            if (headerControl != null && behavior != null)
            {
                headerControl.DisplaySubText = behavior.GetUpdatedDisplayText(headerControl.SubText, behavior.AssociatedObject.TextLine2);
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

            textTruncation = new TextTruncationConverter();

            // The converter is created before these bindings, because applying a binding can raise
            // the change callbacks, which use it.
            SetBindings(TruncatedTextProperty, "Text");
            SetBindings(TruncatedSubTextProperty, "SubText");

            current = this;
        }

        /// <summary>
        /// Called when the behavior is being detached.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            // Clearing the values also removes the bindings set in OnAttached, so later Text and
            // SubText changes no longer reach the callbacks.
            AssociatedObject.ClearValue(TruncatedTextProperty);
            AssociatedObject.ClearValue(TruncatedSubTextProperty);

            if (current == this)
            {
                current = null;
            }

            // Restores the full texts; otherwise truncated values would stay in the display
            // properties.
            AssociatedObject.DisplayText = AssociatedObject.Text;
            AssociatedObject.DisplaySubText = AssociatedObject.SubText;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the initial truncation runs once per attach even if the
            // control is loaded again.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            UpdateAllTextTruncations();
        }

        private void UpdateAllTextTruncations()
        {
            // Null or empty texts are skipped, leaving the display value as it was.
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
            if (AssociatedObject.TruncateTexts && textblock != null && AssociatedObject.TextPanel != null)
            {
                // The whole text panel's rendered size is the limit for either line, which is why
                // the first pass waits for Loaded.
                TruncateArgs args = new TruncateArgs { Block = textblock, AvailableSize = AssociatedObject.TextPanel.RenderSize };

                // A converter result that is not a string becomes null here.
                return textTruncation.Convert(untruncatedString, typeof(string), args, null) as string;
            }

            // With truncation off, no text block or no text panel, the text comes back untouched,
            // e.g. "Main street" stays "Main street".
            return untruncatedString;
        }

        private static TruncationBehavior FindBehavior(DependencyObject control)
        {
            // Returns the first TruncationBehavior that still has an associated object; detached
            // ones are skipped.
            foreach (Behavior attached in Interaction.GetBehaviors(control))
            {
                TruncationBehavior truncation = attached as TruncationBehavior;
                if (truncation != null && truncation.AssociatedObject != null)
                {
                    return truncation;
                }
            }

            return null;
        }

        private void SetBindings(DependencyProperty property, string path)
        {
            var binding = new System.Windows.Data.Binding(path);
            // The source is the control itself, so the attached property on the control mirrors
            // its own Text or SubText.
            binding.Source = AssociatedObject;
            AssociatedObject.SetBinding(property, binding);
        }
    }
}
