using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;

namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Represents a teaser template used on the map.
    /// </summary>
    [TemplatePart(Name = "BodyTranslate", Type = typeof(TranslateTransform))]
    [TemplatePart(Name = "AdContentPanel", Type = typeof(Panel))]
    [TemplatePart(Name = "AdActionPanel", Type = typeof(Panel))]
    public class MapTeaser : Control
    {
        #region Dependency properties
        /// <summary>
        /// Identifies the <see cref="Provider"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register("Provider", typeof(string), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="MainText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register("MainText", typeof(string), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="Theme"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(MapTeaserTheme), typeof(MapTeaser), new PropertyMetadata(OnThemeChanged));

        /// <summary>
        /// Identifies the <see cref="ActionType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActionTypeProperty =
            DependencyProperty.Register("ActionType", typeof(AdActionType), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="IconUri"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconUriProperty =
            DependencyProperty.Register("IconUri", typeof(Uri), typeof(MapTeaser), new PropertyMetadata(OnAdIconUriChanged));

        /// <summary>
        /// Identifies the <see cref="AdIconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdIconSourceProperty =
            DependencyProperty.Register("AdIconSource", typeof(BitmapSource), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="IconWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="IconHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="ActionIconWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActionIconWidthProperty =
            DependencyProperty.Register("ActionIconWidth", typeof(double), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="ActionIconHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActionIconHeightProperty =
            DependencyProperty.Register("ActionIconHeight", typeof(double), typeof(MapTeaser), null);

        /// <summary>
        /// Identifies the <see cref="IsVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(MapTeaser), new PropertyMetadata(true, OnIsVisibleChanged));
        #endregion

        /// <summary>
        /// These names must match the TemplatePart attributes and the x:Name values in the control
        /// template.
        /// </summary>
        private const string AdContentPanelKey = "AdContentPanel";
        private const string AdActionPanelKey = "AdActionPanel";
        private const string AdBodyTranslationKey = "BodyTranslate";

        private Panel contentPanel;
        private Panel actionPanel;
        private TranslateTransform bodyTranslate;

        /// <summary>
        /// Occurs when the content area of a teaser is tapped.
        /// </summary>
        public event EventHandler TeaserTap = delegate { };

        /// <summary>
        /// Occurs when the the action area of a teaser is tapped.
        /// </summary>
        public event EventHandler ActionTap = delegate { };

        /// <summary>
        /// Initializes an instance of the <see cref="MapTeaser"/> class.
        /// </summary>
        public MapTeaser()
        {
            // The control takes its template from the default style keyed on this type.
            DefaultStyleKey = typeof(MapTeaser);
        }

        /// <summary>
        /// Gets or sets a value that represents ad icon BitmapSource
        /// </summary>
        public BitmapSource AdIconSource
        {
            get { return (BitmapSource)GetValue(AdIconSourceProperty); }
            set { SetValue(AdIconSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents provider (e.g. advertiser name).
        /// </summary>
        public string Provider
        {
            get { return (string)GetValue(ProviderProperty); }
            set { SetValue(ProviderProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents title.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the main text.
        /// </summary>
        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents visual theme.
        /// </summary>
        public MapTeaserTheme Theme
        {
            get { return (MapTeaserTheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents action type (e.g. RightArrow).
        /// </summary>
        public AdActionType ActionType
        {
            get { return (AdActionType)GetValue(ActionTypeProperty); }
            set { SetValue(ActionTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the URI of the ad icon.
        /// </summary>
        public Uri IconUri
        {
            get { return (Uri)GetValue(IconUriProperty); }
            set { SetValue(IconUriProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the width of the ad icon.
        /// </summary>
        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the height of the ad icon.
        /// </summary>
        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the width of the action icon.
        /// </summary>
        public double ActionIconWidth
        {
            get { return (double)GetValue(ActionIconWidthProperty); }
            set { SetValue(ActionIconWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the height of the action icon.
        /// </summary>
        public double ActionIconHeight
        {
            get { return (double)GetValue(ActionIconHeightProperty); }
            set { SetValue(ActionIconHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the visibilioty of the teaser.
        /// </summary>
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
        /// <summary>
        /// Builds the visual tree for the <see cref="MapTeaser"/> 
        /// control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

			// A missing or wrongly typed part comes back as null, and the steps below that use it
			// are skipped.
			actionPanel = GetTemplateChild(AdActionPanelKey) as Panel;
			contentPanel = GetTemplateChild(AdContentPanelKey) as Panel;
            bodyTranslate = GetTemplateChild(AdBodyTranslationKey) as TranslateTransform;

            if (actionPanel != null)
            {
                actionPanel.Tap += OnActionPanelTap;

                // Only the action panel drives the Pressed and Normal states. Tapping the content
                // panel gives no pressed feedback.
                actionPanel.ManipulationStarted += OnManipulationStarted;
                actionPanel.ManipulationCompleted += OnManipulationCompleted;
            }

            if (contentPanel != null)
            {
                contentPanel.Tap += OnContentPanelTap;
            }

            // The theme is applied again here because a theme set before the template existed had
            // no visual states to go to.
            UpdateTheme();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size result = base.MeasureOverride(availableSize);

            // The control is clipped to the space it is given, so a body moved above that space is
            // not drawn.
            Rect rect = new Rect(0, 0, availableSize.Width, availableSize.Height);
            Clip = new RectangleGeometry { Rect = rect };

            // While hidden, the body is moved up by the full available height. For example, a
            // height of 120 gives Y = -120, which places the body wholly above the clip.
            if (!IsVisible && bodyTranslate != null)
            {
                bodyTranslate.Y = -availableSize.Height;
            }

            return result;
        }

        /// <summary>
        /// The theme is shown through visual states and not by setting brushes.
        /// </summary>
        private static void OnThemeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MapTeaser teaser = (MapTeaser)sender;
            teaser.UpdateTheme();
        }

        /// <summary>
        /// AdIconSource is derived from IconUri. A value set on AdIconSource directly is replaced
        /// at the next IconUri change.
        /// </summary>
        private static void OnAdIconUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            MapTeaser teaser = (MapTeaser)d;
            Uri iconUri = (Uri)args.NewValue;

            var bitmap = iconUri != null ? new BitmapImage(iconUri) : null;
            teaser.AdIconSource = bitmap;
        }


        /// <summary>
        /// Visibility changes after the first one go through the animated Hidden and Visible
        /// states.
        /// </summary>
        private static void OnIsVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MapTeaser mapTeaser = (MapTeaser)sender;
            mapTeaser.UpdateVisibility();
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs args)
        {
            VisualStateManager.GoToState(this, "Pressed", false);
        }

        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
        {
            VisualStateManager.GoToState(this, "Normal", false);
        }

        private void UpdateTheme()
        {
            // The enum member name is used as the state name, so each MapTeaserTheme value needs a
            // visual state with the same name. If no state matches, GoToState changes nothing.
            VisualStateManager.GoToState(this, Theme.ToString(), false);
        }

        private void UpdateVisibility()
        {
            UpdateVisibility(true);
        }

        private void UpdateVisibility(bool animate)
        {
            // The template must define both a Visible and a Hidden state.
            string stateName = IsVisible ? "Visible" : "Hidden";
            VisualStateManager.GoToState(this, stateName, animate);
        }

        private void OnContentPanelTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // TeaserTap starts with an empty handler, so it is never null here.
            TeaserTap(this, EventArgs.Empty);
        }

        private void OnActionPanelTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // This tap is not marked handled, so it keeps routing upward. If the template nests
            // the action panel inside the content panel, TeaserTap is raised as well.
            ActionTap(this, EventArgs.Empty);
        }
    }
}
