/*
 * A route-preview panel that places its destination browser, route details, route-options preview
 * and license error area beside a map, and exposes child-control events and state through
 * IRoutePlannerPanel. Two settings drive its layout: orientation and the maximized state. Changing
 * either recomputes the grid placement or the slide animation in AdjustContents, then tells Map
 * which part of the page stays uncovered via AdjustMapViewport. Map must be assigned before
 * Orientation, SetMaximizedState or LoadStateFrom is used, since each of these ends by calling it.
 * SetLicenseState only records a flag that AdjustContents reads, so it takes effect on the next
 * layout adjustment.
 */
using Drive.Common.Assets.i18n;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UnitSystem = Drive.Entities.UnitSystem;

namespace Drive.Controls
{
  public partial class RoutePlannerPanel : UserControl, IRoutePlannerPanel
  {
    /// <summary>
    /// As with the three events below, subscriptions are forwarded straight to the child control,
    /// so the handlers are stored on SelectDestinationButton rather than on this panel.
    /// </summary>
    public event RoutedEventHandler SelectDestinationButtonClick
    {
      add { SelectDestinationButton.Click += value; }
      remove { SelectDestinationButton.Click -= value; }
    }

    public event EventHandler<EventArgs> DestinationBrowserSelectionChanged
    {
      add { PanelDestinationBrowser.SelectionChanged += value; }
      remove { PanelDestinationBrowser.SelectionChanged -= value; }
    }

    public event RoutedEventHandler RouteOptionsLiteTap
    {
      add { PanelRouteDetails.RouteSettingsClick += value; }
      remove { PanelRouteDetails.RouteSettingsClick -= value; }
    }

    public event RoutedEventHandler DirectionsButtonClick
    {
      add { PanelRouteDetails.DirectionsButtonClick += value; }
      remove { PanelRouteDetails.DirectionsButtonClick -= value; }
    }

    /// <summary>
    /// Dictionary key under which SaveStateTo writes IsMaximized and LoadStateFrom reads it back.
    /// </summary>
    public const string IS_MAXIMIZED_KEY = "IsMaximized";
    private PageOrientation orientation;
    /// <summary>
    /// Read once in the constructor from the XAML-declared visibility; nothing in this class
    /// updates it afterwards, and AdjustContents uses it to size the slide.
    /// </summary>
    private bool isRouteSettingsButtonVisible;
    /// <summary>
    /// Set by SetLicenseState; when true, AdjustContents adds room for the license error panel.
    /// </summary>
    private bool limitedLicense;

    public Drive.Controls.Interfaces.IRichMap Map { get; set; }


    public DestinationBrowser DestinationsBrowser
    {
      get { return PanelDestinationBrowser; }
    }

    public RouteOptionsPreview RouteOptionsPreview
    {
      get { return PanelRouteOptionsPreview; }
    }

    public Button StartNavigationButton
    {
      get { return PanelStartNavigationButton; }
    }

    public RouteInfo RouteDetails
    {
      get { return PanelRouteDetails; }
    }

    public int SelectedDestinationIndex
    {
      get { return PanelDestinationBrowser.SelectedIndex; }
    }

    public Destination SelectedDestination
    {
      // Returns null while the browser has not been created yet, such as before
      // InitializeComponent runs.
      get { return PanelDestinationBrowser == null ? null : PanelDestinationBrowser.SelectedDestination; }
    }

    public bool IsLandscape
    {
      get { return FwUtils.IsLandscape(orientation); }
    }

    /// <summary>
    /// Only SetMaximizedState and LoadStateFrom change this value.
    /// </summary>
    public bool IsMaximized { get; private set; }

    public PageOrientation Orientation
    {
      get
      {
        return orientation;
      }
      set
      {
        orientation = value;
        // Landscape puts the content in column 1 across both rows, with a fixed width and
        // automatic height (NaN). Portrait puts it in row 1 of column 0, with a fixed height and
        // automatic width. The options preview and the error panel swap their vertical alignment
        // to match.
        if (IsLandscape)
        {
          ContentLayout.Width = AppResources.Get<double>("UI_Preview_Contents_Landscape_Width");
          ContentLayout.Height = double.NaN;
          Grid.SetColumn(ContentLayout, 1);
          Grid.SetRow(ContentLayout, 0);
          Grid.SetRowSpan(ContentLayout, 2);
          PanelRouteDetails.MaxTextWidth = AppResources.Get<double>("UI_Preview_Panel_Landscape_TextWidth");
          PanelRouteOptionsPreview.VerticalAlignment = VerticalAlignment.Top;
          LicenseErrorPanel.VerticalAlignment = VerticalAlignment.Bottom;
        }
        else
        {
          ContentLayout.Width = double.NaN;
          ContentLayout.Height = AppResources.Get<double>("UI_Preview_Contents_Portrait_Height");
          Grid.SetColumn(ContentLayout, 0);
          Grid.SetRow(ContentLayout, 1);
          Grid.SetRowSpan(ContentLayout, 1);
          PanelRouteDetails.MaxTextWidth = AppResources.Get<double>("UI_Preview_Panel_Portrait_TextWidth");
          PanelRouteOptionsPreview.VerticalAlignment = VerticalAlignment.Bottom;
          LicenseErrorPanel.VerticalAlignment = VerticalAlignment.Top;
        }
        // Children are updated after the grid move. AdjustContents then runs with zero duration,
        // so the panel snaps to its new offset before the map viewport is recomputed.
        PanelDestinationBrowser.Orientation = orientation;
        PanelRouteOptionsPreview.SetOrientation(IsLandscape);
        AdjustContents();
        AdjustMapViewport();
      }
    }

    public ApplicationPage ParentPage { get; set;}

    /// <summary>
    /// Explicit implementation, so callers using the interface reach the control's own Visibility
    /// without adding a public member.
    /// </summary>
    Visibility IRoutePlannerPanel.Visibility
    {
      get { return base.Visibility; }
      set { base.Visibility = value; }
    }

    public RoutePlannerPanel()
    {
      InitializeComponent();
      // Must follow InitializeComponent, which creates PanelRouteDetails.
      isRouteSettingsButtonVisible = PanelRouteDetails.RouteSettingsButton.Visibility == Visibility.Visible;
    }

    public void SetMaximizedState(bool isMaximized, bool useAnimation = true, int panelAnimationDelayMs = 0)
    {
      IsMaximized = isMaximized;
      // A zero duration makes the storyboard jump straight to its end values.
      double animationDuration = useAnimation ? AppResources.Get<double>("UI_Animation_Duration") : 0;
      ApplyMaximizedState(animationDuration, panelAnimationDelayMs);
    }

    public void AdjustViewport()
    {
      AdjustMapViewport();
    }

    public void SetCommuteEditDestinationSelectionUI()
    {
      SelectDestinationButton.Content = StringResources.WP_Drive_MyCommute_selec;
      PanelDestinationBrowser.ShowFavoritesButton = false;
    }

    public void SetBrowseUIVisible(bool visible)
    {
      Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
      // The chained assignment gives the browser and the button the same visibility.
      PanelDestinationBrowser.Visibility = SelectDestinationButton.Visibility = visibility;
    }

    public void SetRoutePreviewUIVisible(bool visible)
    {
      Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
      PanelRouteDetails.Visibility = PanelStartNavigationButton.Visibility = visibility;
    }

    public void SetRouteCalculationUIVisible(bool visible)
    {
      Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
      RouteCalculationPanel.Visibility = RouteCalculationProgressBar.Visibility = visibility;
      // The bar is indeterminate only while it is shown.
      RouteCalculationProgressBar.IsIndeterminate = visible;
    }

    public void SetReverseGeoCodingUIVisible(bool visible)
    {
      Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
      ReverseGeocodingProgressBar.Visibility = visibility;
    }

    public void SetLicenseErrorPanelVisible(bool visible)
    {
      Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
      LicenseErrorPanel.Visibility = visibility;
    }

    public void SetRouteOptionsPreviewVisible(bool visible)
    {
      PanelRouteOptionsPreview.SetVisibile(visible);
    }

    public void SetRouteInfo(IRoute route, UnitSystem unit)
    {
      // Length and Duration are each split into a readable value and a unit, which go into
      // separate fields of the details panel.
      GenericMeasure distanceMeasure = DistanceHelper.GetReadableDistanceMeasure(route.Length, unit, 0);
      GenericMeasure timeMeasure = TimeHelper.GetReadableMeasure(route.Duration, true);
      PanelRouteDetails.Header = distanceMeasure.Value;
      PanelRouteDetails.DistanceUnit = distanceMeasure.Unit;
      PanelRouteDetails.TimeHeader = timeMeasure.Value;
      PanelRouteDetails.TimeUnit = timeMeasure.Unit;
      // Requires a selected destination; SelectedDestination returns null otherwise, and reading
      // AddressTitle from null throws.
      PanelRouteDetails.Title = SelectedDestination.AddressTitle;
    }

    public void SetLicenseState(bool isRouteLicensed)
    {
      // The licensed branch changes only the label and leaves the button's visibility untouched.
      if (isRouteLicensed)
      {
        PanelStartNavigationButton.Content = StringResources.wp7_drive_start_navigation_btn;
      }
      else
      {
        PanelStartNavigationButton.Content = StringResources.wp_drive_RoutePreview_error_2;
        // When unlicensed, the button shows the error text and stays visible only if the upgrade
        // feature is enabled.
        PanelStartNavigationButton.Visibility = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade)
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;
      }
      // Read by AdjustContents; no relayout happens here.
      limitedLicense = !isRouteLicensed;
    }

    public void SaveStateTo(IDictionary<string, object> state)
    {
      state[IS_MAXIMIZED_KEY] = IsMaximized;
    }

    public void LoadStateFrom(IDictionary<string, object> state)
    {
      // Expects the entry written by SaveStateTo; a missing key or a value that is not a bool
      // throws here.
      IsMaximized = (bool)state[IS_MAXIMIZED_KEY];
      // Restores the state with no animation and no delay.
      ApplyMaximizedState(0);
    }

    private void ApplyMaximizedState(double animationDuration, int panelAnimationDelayMs = 0)
    {
      // Only the panel slide is deferred by panelAnimationDelayMs; the viewport and the map
      // controls below update at once.
      if (panelAnimationDelayMs > 0)
      {
        Deferred.Execute(() => AdjustContents(animationDuration), panelAnimationDelayMs);
      }
      else
      {
        AdjustContents(animationDuration);
      }
      AdjustMapViewport();
      Map.SetMapControlsVisibility(IsMaximized);
    }

    private void AdjustContents(double duration = 0)
    {
      double sourceX, sourceY, destinationX, destinationY;
      if (IsLandscape)
      {
        // In landscape the slide distance is the rendered width when the settings button or
        // license error may widen the panel and layout has already run (ActualWidth > 0);
        // otherwise it is the resource width.
        double width = (isRouteSettingsButtonVisible || limitedLicense) && ActualWidth > 0
          ? ActualWidth : AppResources.Get<double>("UI_Preview_Contents_Landscape_Width");
        // Maximizing animates X from 0 to width, moving the panel by its own size; restoring
        // animates it back to 0.
        sourceX = IsMaximized ? 0 : width;
        destinationX = IsMaximized ? width : 0;
        sourceY = destinationY = 0;
      }
      else
      {
        // The portrait slide distance adds the optional options and error heights to the base
        // height, e.g. 300 + 60 + 40 = 400 when both are shown.
        double height = AppResources.Get<double>("UI_Preview_Contents_Portrait_Height") +
          (isRouteSettingsButtonVisible ? AppResources.Get<double>("UI_Route_Options_Preview_Height") : 0) +
          (limitedLicense ? AppResources.Get<double>("UI_Route_Panel_License_Error_Height") : 0);
        sourceY = IsMaximized ? 0 : height;
        destinationY = IsMaximized ? height : 0;
        sourceX = destinationX = 0;
      }

      // Stopping first lets the new slide start from its From values even if a previous slide is
      // still running.
      SlideStoryboard.Stop();
      SlideXAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
      SlideYAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
      SlideXAnimation.From = sourceX;
      SlideXAnimation.To = destinationX;
      SlideYAnimation.From = sourceY;
      SlideYAnimation.To = destinationY;
      SlideStoryboard.Begin();

      // The route-options preview runs its own slide with the same duration.
      if (IsMaximized)
      {
        PanelRouteOptionsPreview.SlideOut(duration);
      }
      else
      {
        PanelRouteOptionsPreview.SlideIn(duration);
      }
    }

    private void AdjustMapViewport()
    {
      Size virtualPageSize = ScreenResolutionHelper.GetVirtualPageSize(IsLandscape);
      // The viewport starts at the origin, and its size is the page area the panel leaves
      // uncovered.
      Rect viewport = new Rect { X = 0, Y = 0 };
      if (IsMaximized)
      {
        viewport.Height = virtualPageSize.Height;
        viewport.Width = virtualPageSize.Width;
      }
      else
      {
        if (IsLandscape)
        {
          // E.g. a page 800 wide and a panel 300 wide give a viewport 500 wide; with right-to-left
          // flow it starts at X = 300.
          double width = AppResources.Get<double>("UI_Preview_Contents_Landscape_Width");
          viewport.Height = virtualPageSize.Height;
          viewport.Width = virtualPageSize.Width - width;
          viewport.X = FlowDirection == FlowDirection.RightToLeft ? width : 0;
        }
        else
        {
          // Uses the base height only, even when AdjustContents slides the panel by a larger
          // amount.
          double height = AppResources.Get<double>("UI_Preview_Contents_Portrait_Height");
          viewport.Height = virtualPageSize.Height - height;
          viewport.Width = virtualPageSize.Width;
          viewport.X = 0;
        }
      }
      Map.SetViewport(viewport, virtualPageSize, IsMaximized, 0);
    }
  }
}
