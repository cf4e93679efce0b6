using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Linq;
using CydeNo.Services;

namespace CydeNo.UIComponents
{
    /// <summary>
    /// An ApplicationBar that exposes features via MVVM style properties.
    /// </summary>
    [ContentProperty("Buttons")]
    public class BindableApplicationBar :
        ItemsControl,
        IApplicationBar
    {
        /// <summary>
        /// The native bar is not part of the visual tree. This control fills it from its Items and
        /// hands it to the hosting page in UpdatePage.
        /// </summary>
        private readonly ApplicationBar applicationBar;

        private bool allowVisibilityChange = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BindableApplicationBar" /> class.
        /// </summary>
        public BindableApplicationBar()
            : base()
        {
            applicationBar = new ApplicationBar();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ForegroundColor = (Color)Application.Current.Resources["PhoneForegroundColor"];
        }

        /// <summary>
        /// Occurs when changes occur to the bar's state.
        /// </summary>
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the application bar is loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The IsMenuEnabledProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsMenuEnabledProperty =
            DependencyProperty.RegisterAttached
            (
                "IsMenuEnabled",
                typeof(bool),
                typeof(BindableApplicationBar),
                new PropertyMetadata(true, OnEnabledChanged)
            );

        /// <summary>
        /// Gets the collection of menu items.
        /// </summary>
        public System.Collections.IList MenuItems
        {
            // MenuItems and Buttons both return the same Items collection. OnItemsChanged sorts
            // the entries by their type.
            get { return Items; }
        }

        /// <summary>
        /// Gets the collection of application bar buttons in MVVM scenarios.
        /// </summary>
        public System.Collections.IList Buttons
        {
            get
            {
                return Items;
            }
        }

        /// <summary>
        /// The IsVisibleProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached
            (
                "IsVisible",
                typeof(bool),
                typeof(BindableApplicationBar),
                new PropertyMetadata(true, OnIsVisibleChanged)
            );
        

        /// <summary>
        /// Gets or sets a value indicating whether this instance allows visibility change.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance allows visibility change; otherwise, <c>false</c>.
        /// </value>
        public bool AllowVisibilityChange
        {
            get { return allowVisibilityChange; }
            set { allowVisibilityChange = value; }
        }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        /// <value>
        /// The opacity.
        /// </value>
        public double ApplicationbarOpacity
        {
            get
            {
                return applicationBar.Opacity;
            }
            set
            {
                applicationBar.Opacity = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the font and outline icons on the application bar.
        /// </summary>
        public Color ForegroundColor
        {
            get
            {
                return applicationBar.ForegroundColor;
            }

            set
            {
                applicationBar.ForegroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the application bar.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return applicationBar.BackgroundColor;
            }

            set
            {
                applicationBar.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets the default height of the visible portion of the application bar.
        /// </summary>
        public double DefaultSize
        {
            get
            {
                return applicationBar.DefaultSize;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the application bar has a menu that the user can access.
        /// </summary>
        public bool IsMenuEnabled
        {
            get
            {
                return applicationBar.IsMenuEnabled;
            }

            set
            {
                applicationBar.IsMenuEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the application bar is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }

            set
            {
                // The setter updates the native bar even when the value is unchanged. A binding
                // bypasses this setter and reaches ChangeVisibility only through
                // OnIsVisibleChanged.
                ChangeVisibility(value);
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets the height of the application bar when in mini mode in a device-independent unit (1/96 inch per unit).
        /// </summary>
        public double MiniSize
        {
            get
            {
                return applicationBar.MiniSize;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the application bar is in default mode or mini mode..
        /// </summary>
        public ApplicationBarMode Mode
        {
            get
            {
                return applicationBar.Mode;
            }

            set
            {
                applicationBar.Mode = value;
            }
        }

        /// <summary>
        /// The interface's Opacity maps to this control's own Opacity. The native bar's opacity is
        /// exposed through ApplicationbarOpacity.
        /// </summary>
        double IApplicationBar.Opacity
        {
            get { return Opacity; }
            set { Opacity = value; }
        }

        /// <summary>
        /// Removes all buttons from the application bar.
        /// </summary>
        public void ClearButtons()
        {
            // Each Remove below raises OnItemsChanged, which rebuilds the native bar from the
            // remaining items, so menu items come back after this Clear.
            applicationBar.Buttons.Clear();

            // ToList takes a snapshot, because removing from Items while enumerating it directly
            // would invalidate the enumeration.
            foreach (var visButton in this.Items.Where(c => c is BindableApplicationBarIconButton).Cast<BindableApplicationBarIconButton>().ToList())
            {
                // The handler is detached so a removed button can no longer trigger a rebuild.
                visButton.IsVisibleChanged -= OnButtonIsVisibleChanged;
                Buttons.Remove(visButton);
            }
        }

        internal void UpdatePage()
        {
            // An unloaded bar has no page above it to attach to. OnLoaded calls this again once
            // the bar is loaded.
            if (!IsLoaded)
            {
                return;
            }

            // The bar attaches to the nearest PhoneApplicationPage above it. If there is none, the
            // page is left as it is.
            PhoneApplicationPage page = (PhoneApplicationPage)Services.Helper.GetVisualAncestors(this).
                FirstOrDefault(c => c is PhoneApplicationPage);

            // The bar is assigned only when the page holds a different one, so repeated calls do
            // not reassign the same bar.
            if (page != null && page.ApplicationBar != applicationBar)
            {
                page.ApplicationBar = applicationBar;
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // The native collections are rebuilt from scratch on every change, keeping the order
            // of Items. Buttons and menu items are filtered by type.
            applicationBar.Buttons.Clear();
            applicationBar.MenuItems.Clear();

            foreach (var visButton in this.Items.Where(c => c is BindableApplicationBarIconButton).Cast<BindableApplicationBarIconButton>())
            {
                // Removing the handler before adding it keeps each wrapper subscribed exactly once
                // across repeated rebuilds.
                visButton.IsVisibleChanged -= OnButtonIsVisibleChanged;
                visButton.IsVisibleChanged += OnButtonIsVisibleChanged;

                // Hidden wrappers stay in Items but are left out of the native bar.
                if (visButton.IsVisible == true)
                {
                    applicationBar.Buttons.Add(visButton.Element);
                }
            }

            foreach (var visButton in this.Items.Where(c => c is BindableApplicationBarMenuItem).Cast<BindableApplicationBarMenuItem>())
            {
                visButton.IsVisibleChanged -= OnButtonIsVisibleChanged;
                visButton.IsVisibleChanged += OnButtonIsVisibleChanged;

                if (visButton.IsVisible == true)
                {
                    applicationBar.MenuItems.Add(visButton.Element);
                }
            }

            // After each rebuild, visibility is reapplied through ChangeVisibility. The bar then
            // hides itself if no visible button or menu item remains.
            if (AllowVisibilityChange == true)
            {
                ChangeVisibility(this.IsVisible);
            }
        }

        private static void OnEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var bar = dependencyObject as BindableApplicationBar;
            if (bar != null)
            {
                if (eventArgs.NewValue != eventArgs.OldValue)
                {
                    // Only the exact strings "True" and "False" are parsed. Any other value must
                    // be a bool, or the cast throws.
                    var stringValue = eventArgs.NewValue as string;
                    var newValue = !string.IsNullOrEmpty(stringValue) && (stringValue == bool.TrueString || stringValue == bool.FalseString)
                        ? bool.Parse(stringValue)
                        : (bool)eventArgs.NewValue;

                    // This reaches only the menu items and buttons in the native bar at this
                    // moment.
                    bar.applicationBar.IsMenuEnabled = newValue;

                    if (bar.applicationBar.MenuItems != null)
                    {
                        foreach (ApplicationBarMenuItem menuItem in bar.applicationBar.MenuItems)
                        {
                            menuItem.IsEnabled = newValue;
                        }
                    }

                    if (bar.applicationBar.Buttons != null)
                    {
                        foreach (ApplicationBarIconButton button in bar.applicationBar.Buttons)
                        {
                            button.IsEnabled = newValue;
                        }
                    }
                }
            }
        }

        private static void OnIsVisibleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var bar = dependencyObject as BindableApplicationBar;
            if (bar != null)
            {
                if (eventArgs.NewValue != eventArgs.OldValue)
                {
                    var stringValue = eventArgs.NewValue as string;
                    var newValue = !string.IsNullOrEmpty(stringValue) && (stringValue == bool.TrueString || stringValue == bool.FalseString)
                        ? bool.Parse(stringValue)
                        : (bool)eventArgs.NewValue;
                    bar.ChangeVisibility(newValue);
                }
            }
        }

        private void ChangeVisibility(bool newVal)
        {
            // The native bar is shown only when requested and when it holds at least one button or
            // menu item. For example, IsVisible true with 0 buttons and 0 menu items leaves it
            // hidden.
            applicationBar.IsVisible = newVal && CouldBeVisbile();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            IsLoaded = true;

            this.UpdatePage();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the flag stops UpdatePage from assigning the bar. The page keeps whatever
            // bar it already holds.
            IsLoaded = false;
        }

        private bool CouldBeVisbile()
        {
            return applicationBar.Buttons.Count != 0 || applicationBar.MenuItems.Count != 0;
        }

        private void OnButtonIsVisibleChanged(object sender, EventArgs e)
        {
            // A visibility change on a single wrapper triggers a full rebuild through a Reset
            // notification.
            this.OnItemsChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
