using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Component that will show progress bar in indeterminate state when it is displayed.
    /// That means that while it is visible, animation is playing.
    /// </summary>
    internal class IndeterminateProgressBar : NonRecursiveProgressBar
    {
        private readonly Dictionary<FrameworkElement, DependencyProperty> bindings = 
            new Dictionary<FrameworkElement, DependencyProperty>();

        /// <summary>
        /// Occurs when a System.Windows.FrameworkElement has been constructed and added to
        /// the object tree.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Additional argument for the Loaded event.</param>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The base class restores the state first, and then the visibility watchers are
            // attached.
            base.OnLoaded(sender, e);
            RegisterEvents();
        }

        /// <summary>
        /// Occurs when a System.Windows.FrameworkElement is no longer connected to the
        /// main object tree.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Additional argument for the Unloaded event.</param>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);
            UnRegisterEvents();
        }

        /// <summary>
        /// Subscribe to property changed events.
        /// </summary>
        private void RegisterEvents()
        {
            // Bindings from an earlier load are dropped before re-registering, because the
            // dictionary rejects duplicate elements.
            this.bindings.Clear();
            RegisterNotification("Visibility", this, OnVisibilityChanged);

            var candidate = VisualTreeHelper.GetParent(this);
            // The walk goes up the visual tree and stops at the page, so a visibility change on
            // any ancestor up to the page reaches this bar.
            while (candidate != null && !(candidate is Microsoft.Phone.Controls.PhoneApplicationPage))
            {
                var frameworkElement = candidate as FrameworkElement;
                if (frameworkElement != null)
                {
                    RegisterNotification("Visibility", frameworkElement, OnVisibilityChanged);
                }

                candidate = VisualTreeHelper.GetParent(candidate);
            }
        }

        /// <summary>
        /// Unsubscribe to property changed events.
        /// </summary>
        private void UnRegisterEvents()
        {
            foreach (var binding in this.bindings)
            {
                // Clearing the attached property removes the binding, so the callbacks stop after
                // unload.
                binding.Key.ClearValue(binding.Value);
            }

            this.bindings.Clear();
        }

        /// <summary>
        /// Handles visibility change.
        /// </summary>
        /// <param name="o">Sender</param>
        /// <param name="args">Event arguments</param>
        private void OnVisibilityChanged(object o, DependencyPropertyChangedEventArgs args)
        {
            // This is a guard against a null new value, for example when the binding is cleared.
            if (args.NewValue == null)
            {
                return;
            }

            // Any watched element becoming Collapsed stops the animation. When any of them becomes
            // Visible, it starts again, even if another ancestor is still hidden.
            this.IsIndeterminate = ((Visibility)args.NewValue) == Visibility.Visible;
            this.Opacity = this.IsIndeterminate ? 1.0 : 0.0;
        }

        /// <summary>
        /// Subscribe to property changed event, i.e. visibility property.
        /// </summary>
        /// <param name="propName">Property name</param>
        /// <param name="element">Fraemwork element subscribing to the property</param>
        /// <param name="callback">Callback</param>
        private void RegisterNotification(string propName, FrameworkElement element, PropertyChangedCallback callback)
        {
            var binding = new Binding(propName) { Source = element };
            // A new attached property is registered on every call, as a hook whose change callback
            // fires when the bound Visibility changes.
            var property = DependencyProperty.RegisterAttached(propName, typeof(object), typeof(object),
                new PropertyMetadata(callback));
            element.SetBinding(property, binding);
            bindings.Add(element, property);
        }
    }
}
