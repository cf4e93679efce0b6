/*
 * Shows one overlay at a time from a queue. Show adds an overlay and Hide removes it, and each
 * then re-sorts the queue by Priority and makes the overlay with the lowest value Current. Setting
 * Current raises ContentChanging and switches the visual states of the outgoing and incoming
 * overlays. Unless a handler marks the change as handled, it then swaps the presented content and
 * raises ContentChanged. After the first load it hooks the phone frame's back key through a weak
 * listener, so the current overlay can consume a back press and hide itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Serves as a placeholder for content in Overlay which gets shown at runtime.
    /// </summary>
    public sealed class OverlayPresenter : ContentPresenter
    {
        /// <summary>
        /// Written only through the Current setter, so the change events and visual state updates
        /// always happen together.
        /// </summary>
        private Overlay current;

        public OverlayPresenter()
        {
            Queue = new List<Overlay>();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Occurs when the content has been changed.
        /// </summary>
        public event EventHandler<OverlayEventArgs> ContentChanged = (param0, param1) => { };

        /// <summary>
        /// Occurs when the content is about to change.
        /// </summary>
        public event EventHandler<OverlayEventArgs> ContentChanging = (param0, param1) => { };

        /// <summary>
        /// Gets the currently shown overlay.
        /// </summary>
        public Overlay Current
        {
            get
            {
                return current;
            }

            private set
            {
                // Assigning the overlay that is already current does nothing, and no events fire.
                if (current == value)
                {
                    return;
                }

                var previous = current;
                var e = new OverlayEventArgs(value, previous);
                // True only when going from no overlay to one, or from one to none. It is passed
                // as the transition flag, so state animations run only in those cases and a swap
                // between two overlays switches states without transitions.
                var stateChanged = value == null ^ previous == null;

                // Raised before current changes. A handler that sets Handled keeps the presenter's
                // Content and ContentChanged untouched, while the visual states below still
                // switch.
                ContentChanging(this, e);

                current = value;

                // Optimized manipulation routing is turned on only when an overlay is shown and a
                // handler claimed the change.
                base.UseOptimizedManipulationRouting = value != null && e.Handled;

                if (previous != null)
                {
                    // If the overlay has no state with this name, GoToState returns false and
                    // visibility is set directly instead.
                    if (!VisualStateManager.GoToState(previous, "CollapsedOverlay", stateChanged))
                    {
                        previous.Visibility = Visibility.Collapsed;
                    }
                }

                if (value != null)
                {
                    if (!VisualStateManager.GoToState(value, "VisibleOverlay", stateChanged))
                    {
                        value.Visibility = Visibility.Visible;
                    }
                }

                if (e.Handled)
                {
                    return;
                }

                // When the last overlay is hidden, value is null and the old content stays in
                // place, already collapsed above.
                base.Content = value ?? base.Content;

                ContentChanged(this, e);
            }
        }

        /// <summary>
        /// Holds each overlay at most once. ShowPriorityOverlay re-sorts it in place on every Show
        /// and Hide.
        /// </summary>
        internal List<Overlay> Queue { get; private set; }

        public void Show(Overlay overlay)
        {
            if (overlay == null)
            {
                return;
            }

            // Showing an overlay that is already queued adds no duplicate, but it still
            // re-evaluates which overlay is current.
            if (!Queue.Contains(overlay))
            {
                Queue.Add(overlay);
            }

            ShowPriorityOverlay();
        }

        public void Hide(Overlay overlay)
        {
            if (overlay == null)
            {
                return;
            }

            if (!Queue.Contains(overlay))
            {
                return;
            }

            Queue.Remove(overlay);

            ShowPriorityOverlay();
        }

        private void ShowPriorityOverlay()
        {
            if (Queue.Count == 0)
            {
                Current = null;
                return;
            }

            // Sorts ascending by Priority, so an overlay with Priority 1 is shown ahead of a
            // LiveSightOverlay with 3. List.Sort is unstable, so overlays with equal priority can
            // end up in any order.
            Queue.Sort((overlay1, overlay2) => overlay1.Priority > overlay2.Priority ? 1 : overlay1.Priority < overlay2.Priority ? -1 : 0);

            Current = Queue[0];
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once, so the back-key hookup happens only on the first load.
            Loaded -= OnLoaded;

            var frame = Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;

            if (frame != null)
            {
                // The weak listener keeps the frame's event from holding this presenter alive.
                var weakListener = new WeakEventListener<OverlayPresenter, object, System.ComponentModel.CancelEventArgs>(this);

                weakListener.OnEventAction = (i, obj, args) =>
                {
                    if (i.Current != null)
                    {
                        // Cancels navigation and hides the overlay only when HandleBack returns
                        // true. Otherwise the back press goes on as usual.
                        if (i.Current.HandleBack())
                        {
                            args.Cancel = true;
                            i.Hide(i.Current);
                        }
                    }
                };

                frame.BackKeyPress += weakListener.OnEvent;
            }
        }
    }
}
