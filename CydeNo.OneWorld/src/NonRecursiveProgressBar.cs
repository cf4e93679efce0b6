using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This component had been renamed to IndeterminateProgressBar.
    /// </summary>
    [Obsolete("Do not use. This class will be removed in the next release")]
    public class NonRecursiveProgressBar : ProgressBar
    {
        private bool? previousIndeterminateState;

        /// <summary>
        /// Initializes a new instance of the <see cref="NonRecursiveProgressBar"/> class.
        /// </summary>
        public NonRecursiveProgressBar()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Occurs when a System.Windows.FrameworkElement has been constructed and added to
        /// the object tree.
        /// </summary>
        /// <param name="sender">The object that raises an event.</param>
        /// <param name="e">Additional argument for the Loaded event.</param>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            Foreground = (Brush)Application.Current.Resources["PhoneAccentBrush"];
            // The indeterminate state saved on unload is restored once, then cleared, so a later
            // load without an unload in between does not reapply it.
            if (previousIndeterminateState.HasValue)
            {
                IsIndeterminate = previousIndeterminateState.Value;
                previousIndeterminateState = null;
            }

            // When not indeterminate the bar is fully transparent, not collapsed, so it keeps its
            // layout space.
            Opacity = IsIndeterminate ? 1.0 : 0.0;
        }

        /// <summary>
        /// Occurs when a System.Windows.FrameworkElement is no longer connected to the
        /// main object tree.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Additional argument for the Unloaded event.</param>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            previousIndeterminateState = IsIndeterminate;
            // The animation is stopped while the bar is out of the tree, and its state is saved
            // for the next load.
            IsIndeterminate = false;
        }
    }
}
