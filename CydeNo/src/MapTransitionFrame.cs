/*
 * Hosts the app's single shared map control inside the frame template, so pages navigate over one
 * map that persists between them. OnApplyTemplate places MapService's map control into the
 * MapControl template slot and binds the overlay slot to its CurrentOverlay. The Navigating
 * handler and OnContentChanged then collapse or show that map as pages change, both through
 * HideMapBackground. The MapControl property is shared state: it is set in OnApplyTemplate, or
 * looked up in HideMapBackground if a navigation arrives first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Services;
using CydeNo.UIComponents;
using CydeNo.UIProcess;

namespace CydeNo
{
    /// <summary>
    /// A TransitionFrame which initializes an OneWorld based transition frame. It combines a standard
    /// frame with the OneWorld stuff.
    /// </summary>
    public class MapTransitionFrame : TransitionFrame
    {
        /// <summary>
        /// Gets the map control.
        /// </summary>
        /// <value>
        /// The map control.
        /// </value>
        protected UIComponents.MapControl MapControl { get; private set; }

        public MapTransitionFrame()
        {
            // The frame's template, which holds the MapControl and OverlayPlaceholder parts looked
            // up in OnApplyTemplate, comes from the application resource MapFrameStyle.
            Style = (Style)Application.Current.Resources["MapFrameStyle"];
            Navigating += OnNavigating;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The frame takes the app-wide map from MapService instead of creating its own.
            MapControl = MapService.Current.MapControl;
            // inject our map into the template
            var placeholder = GetTemplateChild("MapControl") as ContentPresenter;
            if (placeholder != null)
            {
                // The map is wrapped in a new Grid; that Grid, not the map, becomes the
                // presenter's content and is what OneWorld.MapControl.SpinUp receives.
                var container = new Grid();
                container.Children.Add(MapControl);
                placeholder.Content = container;

                OneWorld.MapControl.SpinUp(container);
            }

            // inject the overlay into the template
            var overlayPlaceholder = GetTemplateChild("OverlayPlaceholder") as ContentPresenter;
            if (overlayPlaceholder != null)
            {
                // The overlay presenter follows the map control's CurrentOverlay through a
                // binding, so changing the overlay on the map updates the frame without further
                // calls here.
                overlayPlaceholder.SetBinding(
                    ContentPresenter.ContentProperty, 
                    new Binding("CurrentOverlay") { Source = MapService.Current.MapControl });
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // hide the background map while navigating (e.g. InSearchPage)
            var currentPage = Application.Current.GetCurrentPage();
            // Only pages whose type name starts with "CydeNo" get the tray and map-background
            // handling.
            if (currentPage != null && currentPage.ToString().StartsWith("CydeNo"))
            {
                if (SystemTray.GetIsVisible(currentPage))
                {
                    if (SystemTray.GetOpacity(currentPage).Equals(1d))
                    {
                        // With an opacity of exactly 1 the page is laid out below the tray;
                        // dropping it just under 1 lets the page extend beneath the tray, so 32 is
                        // added to the top margin to keep content clear of it. Because the next
                        // visit sees 0.99999, the margin grows only once per page.
                        SystemTray.SetOpacity(currentPage, 0.99999);
                        currentPage.Margin = 
                            new Thickness(
                                currentPage.Margin.Left, 
                                currentPage.Margin.Top + 32, 
                                currentPage.Margin.Right, 
                                currentPage.Margin.Bottom);
                    }
                }

                var pageContent = newContent as UIElement;
                bool isAMapPage = pageContent is MapListPage || pageContent is Main;
                var oldUIElement = oldContent as UIElement;
                // && binds tighter than ||, so the map is hidden when the new page has an
                // in-transition, or when the old page has an out-transition and the new page is
                // neither MapListPage nor Main. Example: leaving a page that has an out-transition
                // for Main, where Main has no in-transition, shows the map.
                if (pageContent != null && TransitionService.GetNavigationInTransition(pageContent) != null
                    || oldUIElement != null && TransitionService.GetNavigationOutTransition(oldUIElement) != null
                    && !isAMapPage)
                {
                    HideMapBackground(true);
                }
                else
                {
                    HideMapBackground(false);
                }
            }
            base.OnContentChanged(oldContent, newContent);
        }

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Resets any vertical shift of the shared map so the next page starts with it in its
            // default position.
            MapService.Current.MapControl.TranslateTransform.Y = 0;

            // Only URIs beginning with this prefix hide the map when navigation starts; every
            // other navigation makes it visible until OnContentChanged decides again.
            var isLandingPage = e.Uri.ToString().StartsWith("/HERE.");

            HideMapBackground(isLandingPage);
        }

        private void HideMapBackground(bool hide)
        {
            // The visibility change runs inside OneWorld.Extensions.EnsureSync with this frame's
            // Dispatcher; when neither the property nor the MapControl template part gives a
            // control, nothing changes.
            OneWorld.Extensions.EnsureSync(Dispatcher, () =>
                {
                    // Frame's pages and MapTransitionFrame's OnApplyTemplate are not working concurrently
                    // by this way MapControl instance be could have been missed
                    if (MapControl == null)
                    {
                        MapControl = GetTemplateChild("MapControl") as UIComponents.MapControl;
                    }

                    if (MapControl != null)
                        MapControl.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                });
        }
    }
}
