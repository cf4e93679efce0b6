/*
 * Manages how a phone app page carries its navigation message through navigation, shared state
 * storage and tombstoning, and routes taps on map info bubbles to place or ad navigation. On
 * arrival it restores tombstoned and stored messages and merges them into NavigationMessage. It
 * then resets the shared state, applies the map state and binds map events. On departure it
 * unbinds, saves or clears state, tombstones on non-back navigation and runs the navigation-change
 * hook. A static constructor decides once per process whether normal back-stack handling applies,
 * and outside the main entry point it watches frame navigations to context pages until that
 * becomes true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Common;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.UIComponents;
using CydeNo.UIComponents.LiveSight;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIProcess.Commands;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Routes;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// Derived pages supply PageTombStoneId and PageUri and opt into shared state by overriding
    /// IsStateStorable and IsStateRestorable, which both return false here.
    /// </summary>
    public abstract class AppBasePage : PhoneApplicationPage
    {
        #region Internal Properties
        /// <summary>
        /// Suffix appended to PageTombStoneId to form the tombstone key, so each page id gets its
        /// own key (an id "Search" would use "SearchPageNavigationMessage").
        /// </summary>
        internal const string NavigationMessageTombStoneId = "PageNavigationMessage";
      
        /// <summary>
        /// Set only through the PageType constructor; pages built with the parameterless
        /// constructor stay Normal, the enum's default value.
        /// </summary>
        internal PageType Type { get { return type; } }
        #endregion

        #region Macro and Life cycle Methods
        /// <summary>
        /// Runs once, before the first use of AppBasePage, so the entry point is read a single time
        /// per process.
        /// </summary>
        static AppBasePage()
        {
            ApplyNormalBackStackHandling = (NokiaUriMapper.EntryPoint == AppEntrypoint.Main);
            // Apply back-stack handling that ignores context entries and merges redundancies when we are not in normal mode
            if (ApplyNormalBackStackHandling || !(Application.Current is App)) return;
            App app = Application.Current as App;
            PhoneApplicationFrame frame = app.RootFrame;
            if (frame == null) return;
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            NavigatedEventHandler listener = null;
            listener = (object s, NavigationEventArgs e) => {
                var page = app.GetCurrentPage();
				
                if (page is AppBasePage && ((AppBasePage)page).Type == AppBasePage.PageType.Context)
                {
                    // Normal handling switches on only when the back stack has entries and this
                    // context differs from the previous one; reopening the same context URI keeps
                    // the special handling.
                    ApplyNormalBackStackHandling = frame.BackStack.Any() && ((AppBasePage)page).PageUri != lastContext;
                    lastContext = ((AppBasePage)page).PageUri;
                }
				
                // Once normal handling is on, the listener detaches itself, so nothing here can
                // turn the flag back off.
                if (ApplyNormalBackStackHandling) frame.Navigated -= listener;
            };
            frame.Navigated += listener;
        }

        protected AppBasePage()
        {
            // Binding rather than a one-time set lets the system tray foreground follow later
            // changes to MapThemeColor.
            BindingOperations.SetBinding(this, SystemTray.ForegroundColorProperty, new Binding("MapThemeColor") { Source = SettingsService.Current.ApplicationSettings });
            FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the tray binding and flow direction are
        /// applied for typed pages too.
        /// </summary>
        protected AppBasePage(PageType type) : this() { this.type = type; }
        #endregion

        #region Public Abstract Properties
        /// <summary>
        /// ID for the page which is used as a key to store selected user data in <see cref="CydeNo.Services.Storage"/>.
        /// </summary>
        /// <remarks>
        /// This is used to recover the page in case it is not preloaded and the app gets tombstoned when another page is loaded.
        /// This ID is the key of the State that will store any data persisting state
        /// e.g. Searching, RoutePlanning, etc.
        /// </remarks>
        protected abstract string PageTombStoneId { get; }

        /// <summary>
        /// URI of the page that this page represents.
        /// </summary>
        protected abstract string PageUri { get; }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Only context pages react: they force normal back-stack handling and record 2 when the
        /// back stack will be cleared, otherwise 1, which OnNavigatedFrom later turns into a
        /// HandlePageNavigationChanged call.
        /// </summary>
        internal void HandlePageNavigationChange(bool backStackWillBeCleared)
        {
            if(Type == PageType.Context)
            {
                ApplyNormalBackStackHandling = true; 
                isHandlePageNavigationChange = backStackWillBeCleared ? 2 : 1;
                HandlePageNavigationChanging(backStackWillBeCleared);
            }
        }
        #endregion

        #region Public Virtual and Base Implementations
        /// <summary>
        /// Hook for <see cref="CydeNo.Services.MapService"/> to indicate how back navigation will be performed.
        /// </summary>
        /// <remarks>
        /// This method gets called by the <see cref="CydeNo.Services.MapService"/> when
        /// <see cref="CydeNo.Services.MapService.HandlePageNavigationChange"/> gets called. This happens in response
        /// to a navigation to another context than the current or a new query on the same context.
        /// </remarks>
        /// <param name="backStackWillBeCleared">Indicates whether back navigation will be performed to the root 
        /// page of this app or not.</param>
        protected virtual void HandlePageNavigationChanging(bool backStackWillBeCleared) { }

        /// <summary>
        /// Hook for action to perform after back navigation was performed.
        /// </summary>
        /// <remarks>
        /// This method gets called right after leaving a context page, as
        /// a result of back navigation due to some action within the new context.
        /// </remarks>
        /// <param name="backStackWillBeCleared">Indicates whether the root page of this app got reached.</param>
        protected virtual void HandlePageNavigationChanged(bool backStackWillBeCleared)
        {
            // Overrides should call this base so the info bubble still closes after a context
            // change.
            MapService.Current.CloseInfoBubble(false);
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (e != null && e.NavigationMode == NavigationMode.Back)
            {
                // Only fills NavigationMessage from the tombstone when it is still null, so an
                // in-memory message survives.
                RestoreTombstone();
                
                if (e.IsNavigationInitiator)
                {
                    // When this app started the back navigation, the state left by the previous
                    // page is merged in without bubble data, or adopted whole if this page had no
                    // message yet.
                    var previousMessage = Storage.GetState() as MapNavigationMessage;
                    if (previousMessage != null)
                    {
                        if(NavigationMessage != null)
                        {
                            previousMessage.CopyTo(NavigationMessage as MapNavigationMessage, applyBubbleData: false);
                        }
                        else
                        {
                            NavigationMessage = previousMessage;
                        }
                    }

                    // Under protocol entry the page's message replaces NavigationMessage.Current,
                    // but the list and AR data of the outgoing Current are carried over when the
                    // new Current has the matching message type.
                    if (NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol)
                    {
                        var listMessage = NavigationMessage.Current as MapListNavigationMessage;
                        var arMessage = NavigationMessage.Current as ArNavigationMessage;
                        ExpandableComponentData listData = listMessage != null ? listMessage.ExpandableComponentData : null;
                        ArData arData = arMessage != null ? arMessage.ArData : null;

                        NavigationMessage.Current = NavigationMessage;

                        listMessage = NavigationMessage.Current as MapListNavigationMessage;
                        arMessage = NavigationMessage.Current as ArNavigationMessage;
                        if (listMessage != null)
                        {
                            listMessage.ExpandableComponentData = listData;
                        }
                        if (arMessage != null)
                        {
                            arMessage.ArData = arData;
                        }
                    }
                }
            }
            
            // Restoring shared state here overrides whatever the tombstone and the back-navigation
            // merge produced.
            if (IsStateRestorable())
            {
                RestoreState();
            }

            // A pending Current message takes precedence over the page's own. Clearing it makes it
            // a one-shot handoff, and the shared state is reset to a default message afterwards.
            NavigationMessage = NavigationMessage.Current ?? NavigationMessage;
            NavigationMessage.Current = null;
            ClearState();

            // State is applied before events are bound, so applying the map state does not fire
            // this page's bubble-tap handlers.
            ApplyStateData();
            
            BindEvents();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Drops a favorite-bubble handler that never saw its bubble open, so it cannot act on
            // another page.
            if (ClosedBubbleHandler != null)
            {
                MapService.Current.MapControl.InfoBubbleOpenStateChanged -= ClosedBubbleHandler;
                ClosedBubbleHandler = null;
            }

            UnbindEvents();

            // State is kept only when the app-level rule and the page's own predicate both allow
            // it; otherwise the shared state is reset to a default map message.
            if (AppUriMapper.IsAppStateStorable(e) && IsStateStorable(e))
            {
                SaveState();
            }
            else
            {
                ClearState();
            }
            
            // Tombstones only when leaving forward; leaving backwards removes the page, and a null
            // argument skips this too.
            if(e != null && e.NavigationMode != NavigationMode.Back)
            {
                SaveTombstone();
            }
            
            // After a context change, the hook runs with true only for value 2, and a pending map
            // Current is reset to a default message without bubble data.
            if(isHandlePageNavigationChange > 0)
            {
                HandlePageNavigationChanged(isHandlePageNavigationChange == 2);
                var mapState = NavigationMessage.Current as MapNavigationMessage;
                if (mapState != null)
                {
                    new DefaultMapNavigationMessage(false).CopyTo(mapState, applyBubbleData: false);
                }
            }
            // Reset so the hook runs at most once per recorded change.
            isHandlePageNavigationChange = 0;

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Builds a SearchResult for the tapped bubble. Place and route-flag bubbles carry their
        /// own; otherwise one is made from the bubble's title and location, marked as my position
        /// for that bubble type and given an icon for ads. Ad bubbles then go to ad navigation, all
        /// others to place navigation.
        /// </summary>
        protected virtual void OnInfoBubbleTapped(object sender, InfoBubbleTapEventArgs args)
        {
            var bubble = args.InfoBubbleData as BubbleMarker;
            if (bubble == null || !bubble.ContainsValidData) return;

            SearchResult result = null;
            if (bubble is PlaceInfoBubbleData){
                result = (bubble as PlaceInfoBubbleData).SearchResult;
            }else if (bubble is RouteFlagData){
                result = (bubble as RouteFlagData).SearchResult;
            }

            if (result == null)
            {
                result = new SearchResult
                {
                    Title = bubble.Title,
                    Location = bubble.Location,
                    IsMyPosition = bubble is MyPositionInfoBubbleData
                };

                AdsInfoBubbleData adsInfoBubble = bubble as AdsInfoBubbleData;
                if (adsInfoBubble != null)
                {
                    result.IconBaseUrl = adsInfoBubble.AdIconBaseUri;
                }
            }

            // Navigate to ads place.
            AdsInfoBubbleData adInfoBubble = bubble as AdsInfoBubbleData;
            if (adInfoBubble != null)
            {
                // The ad place is filled from the result through Copy, then given the ad's details
                // URI and bubble, so the ad command receives an AdPlace.
                AdPlace adPlace = new AdPlace ();
                result.Copy (adPlace);
                adPlace.AdDetailsUri = adInfoBubble.AdDetailsUri;
                adPlace.InfoBubbleData = adInfoBubble;
                result = adPlace;
                new NavigateToAdCommand(AnalyticsService.EntryPoint.InfoBubble).Execute(result);
            }
            // Navigate to normal place.
            else{
                new NavigateToPlaceCommand(AnalyticsService.ActionContext.map, null, true, true).Execute(result);
            }
        }

        /// <summary>
        /// The page will not be revisited, so its map subscriptions and tombstone entry are
        /// released before listeners are notified.
        /// </summary>
        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);

            UnbindEvents();
            Cleanup();

            if (JournalEntryRemoved != null) JournalEntryRemoved(this, e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // Leaves the back press alone when it is already cancelled, which lets derived pages
            // cancel first and skip this logic.
            if (e == null || e.Cancel) return;
            App app = Application.Current as App;
            // With an empty back stack, pressing back on a non-Main page would leave the app;
            // instead the press is cancelled and Main becomes the root.
            if (ApplyNormalBackStackHandling && app != null && !(this is Main) && !app.GetRootFrame().BackStack.Any())
            {
                e.Cancel = true;
                app.SetMainAsRoot();
                return;
            }

           
            // Resets the shared state on an ordinary back press.
            ClearState();            
        }
        #endregion

        #region Public Virtual and Base Event Binding, Tombstone, and State Methods
        /// <summary>
        /// Bind event handlers which are shared among derivations.
        /// </summary>
        protected virtual void BindEvents()
        {
            // Unbinding first keeps repeated calls from subscribing the handler twice.
            UnbindEvents();

            // When the map control does not exist yet, subscription waits for the page's Loaded
            // event.
            if(MapService.Current.MapControl == null)
            {
                Loaded += OnLoaded;
            } 
            else
            {
                MapService.Current.MapControl.InfoBubbleTap += OnInfoBubbleTapped;
                MapService.Current.MapControl.PanAndScanInfoBubbleTap += OnInfoBubbleTapped;
                MapService.Current.MapControl.MyPositionInfoBubbleTap += OnInfoBubbleTapped;
                MapService.Current.MapControl.PublicTransitInfoBubbleTap += OnInfoBubbleTapped;
                MapService.Current.MapControl.VenueInfoBubbleTap += OnInfoBubbleTapped;
            }
        }

        /// <summary>
        /// Removing a handler that was never added is harmless, so this can run before BindEvents.
        /// </summary>
        protected virtual void UnbindEvents()
        {
            if(MapService.Current.MapControl != null)
            {
                MapService.Current.MapControl.InfoBubbleTap -= OnInfoBubbleTapped;
                MapService.Current.MapControl.PanAndScanInfoBubbleTap -= OnInfoBubbleTapped;
                MapService.Current.MapControl.MyPositionInfoBubbleTap -= OnInfoBubbleTapped;
                MapService.Current.MapControl.PublicTransitInfoBubbleTap -= OnInfoBubbleTapped;
                MapService.Current.MapControl.VenueInfoBubbleTap -= OnInfoBubbleTapped;                
            }
        }

        /// <summary>
        /// Save the current state of the page to the overall state storage.
        /// </summary>
        protected virtual void SaveTombstone()
        {
            // No need to store state if the page wasn't initialized yet or it is a non-tombstone page
            if (string.IsNullOrEmpty(PageTombStoneId))
                return;

            // Refreshes NavigationMessage from GetStateMessage so the stored message reflects the
            // current page state.
            NavigationMessage = GetStateMessage();
            
            Storage.SetTombstoneKey(PageTombStoneId + NavigationMessageTombStoneId, NavigationMessage);
        }

        protected virtual void RestoreTombstone()
        {
            // Restore state if not already restored and if the page is a tombstone page
            if (string.IsNullOrEmpty(PageTombStoneId))
                return;
            
            // A stored value that is not a NavigationMessage yields null.
            NavigationMessage = NavigationMessage ??
                                   Storage.GetTombstoneValue<object>(PageTombStoneId + NavigationMessageTombStoneId, null) as NavigationMessage;
        }

        protected virtual void ClearTombstone()
        {
            // No need to clear state if the page wasn't initialized yet or it is a non-tombstone page
            if (string.IsNullOrEmpty(PageTombStoneId))
                return;

            Storage.ClearTombstoneKey(PageTombStoneId + NavigationMessageTombStoneId);
        }

        /// <summary>
        /// Default hands back the current message; overrides can build a fresh one from page state.
        /// </summary>
        protected virtual NavigationMessage GetStateMessage()
        {
            return NavigationMessage;
        }

        /// <summary>
        /// Returning false makes OnNavigatedFrom clear the shared state unless a derived page opts
        /// in.
        /// </summary>
        protected virtual bool IsStateStorable(NavigationEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Returning false means OnNavigatedTo never restores shared state unless a derived page
        /// opts in.
        /// </summary>
        protected virtual bool IsStateRestorable()
        {
            return false;
        }

        protected virtual void SaveState()
        {
            NavigationMessage = GetStateMessage();
            
            Storage.SetState(NavigationMessage);
        }

        protected virtual void RestoreState()
        {
            // A stored value that is not a NavigationMessage replaces the page's message with
            // null.
            NavigationMessage = Storage.GetState() as NavigationMessage;
        }

        protected virtual void ClearState()
        {
            // The default message records whether the map sits at its default position.
            Storage.SetState(new DefaultMapNavigationMessage(MapService.Current.IsDefaultPosition));
        }
        #endregion

        #region Protected Virtual and Base Methods
        /// <summary>
        /// Called on journal removal; overrides should call base so the tombstone key is still
        /// cleared.
        /// </summary>
        protected virtual void Cleanup()
        {
            ClearTombstone();
        }

        protected virtual void ApplyMapState(bool applyBubbleData = true)
        {
            // Only map messages carry map state, so other message types are ignored.
            if (!(NavigationMessage is MapNavigationMessage)) return;

            MapNavigationMessage mapnavmsg = (MapNavigationMessage)NavigationMessage;
            mapnavmsg.ApplyMapState(applyBubbleData);

            // Favorite bubble handling only matters when bubble data was applied.
            if (!applyBubbleData) return;
            HandleFavoriteInfoBubble(); 
        }
      
        /// <summary>
        /// Replaces any earlier handler, then, if the message holds a favorite bubble, waits for
        /// the next bubble to open. On that first Opened event the handler detaches itself whatever
        /// opened; only when the bubble equals the message's does it remove a non-POI pin from the
        /// pin layer or sync favorites into the pin layer.
        /// </summary>
        protected virtual void HandleFavoriteInfoBubble()
        {
            // Handle fav icon tapping.
            if (ClosedBubbleHandler != null)
            {
                MapService.Current.MapControl.InfoBubbleOpenStateChanged -= ClosedBubbleHandler;
                ClosedBubbleHandler = null;
            }
            MapNavigationMessage msg = NavigationMessage as MapNavigationMessage;
            FavoriteInfoBubbleData msgBubble = msg != null ? msg.InfoBubbleData as FavoriteInfoBubbleData : null;

            if (msgBubble == null)
            {
                return;
            }

            ClosedBubbleHandler = (sender, args) =>
            {
                if (args.Action != InfoBubbleStatusEventArgs.Status.Opened)
                    return;

                MapService.Current.MapControl.InfoBubbleOpenStateChanged -= ClosedBubbleHandler;
                ClosedBubbleHandler = null;

                if (!(args.MapObject is FavoriteInfoBubbleData) || !args.MapObject.Equals(msgBubble))
                    return;

                if (!msgBubble.PoiMode && AppLayers.PinLayer.MapObjects.Contains(args.MapObject))
                {
                    AppLayers.PinLayer.MapObjects.Remove(args.MapObject);
                }
                else
                {
                    AppLayers.SyncLayers(AppLayers.FavoritesLayer, AppLayers.PinLayer);
                }

            };

            MapService.Current.MapControl.InfoBubbleOpenStateChanged += ClosedBubbleHandler;
        }

        protected virtual void ApplyStateData(bool applyBubbleData = true)
        {
            ApplyMapState(applyBubbleData);
        }

        /// <summary>
        /// Removes from the menu the first item whose context-change command targets this page's
        /// own URI, so the page does not offer itself.
        /// </summary>
        protected void HandleApplicationBar(IApplicationBar bar)
        {
            if (bar == null) return;
            var items = bar.MenuItems;
			
            if (items == null) return;
            foreach (var obj in items)
            {
                if (obj is BindableApplicationBarMenuItem)
                {
                    var command = (obj as BindableApplicationBarMenuItem).Command as ContextChangeCommand;
                    if (command != null && !string.IsNullOrEmpty(command.PageUri) && command.PageUri == PageUri)
                    {
                        items.Remove(obj);
                        // Stops right after removing, since the loop cannot continue over a
                        // collection it has just changed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears bubble data from the stored state only when it is a default map message, then
        /// stores it back.
        /// </summary>
        protected void RemoveInfoBubbleDataFromStateData()
        {
            // only for InfoBubble case.
            DefaultMapNavigationMessage msg = CydeNo.Services.Storage.GetState() as DefaultMapNavigationMessage;
            if (msg != null)
            {
                msg.InfoBubbleData = null;
                CydeNo.Services.Storage.SetState(msg);
            }          
        }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Deferred path of BindEvents; detaching from Loaded first keeps later loads from adding
        /// handlers again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            MapService.Current.MapControl.InfoBubbleTap += OnInfoBubbleTapped;
            MapService.Current.MapControl.PanAndScanInfoBubbleTap += OnInfoBubbleTapped;
            MapService.Current.MapControl.MyPositionInfoBubbleTap += OnInfoBubbleTapped;
            MapService.Current.MapControl.PublicTransitInfoBubbleTap += OnInfoBubbleTapped;
            MapService.Current.MapControl.VenueInfoBubbleTap += OnInfoBubbleTapped;
        }
        #endregion

        #region Enum
        /// <summary>
        /// Context pages take part in HandlePageNavigationChange and in the static constructor's
        /// back-stack tracking.
        /// </summary>
        public enum PageType
        {
            Normal,
            Context
        };
        #endregion

        #region Private Members
      
        /// <summary>
        /// A record of the latest context to determine whether back stack handling should be applied or not.
        /// </summary>
        private static string lastContext = string.Empty;

        private readonly PageType type;
        #endregion
        #region Protected Properties
        /// <summary>
        /// Static, so one setting applies to every page; only this class can change it.
        /// </summary>
        protected static bool ApplyNormalBackStackHandling { get; private set; }

        /// <summary>
        /// Message holding this page's restorable state; it can be null when nothing is stored.
        /// </summary>
        protected NavigationMessage NavigationMessage { get; set; }
        /// <summary>
        /// Pending one-shot handler for the favorite bubble, also removed when leaving the page.
        /// </summary>
        protected EventHandler<InfoBubbleStatusEventArgs> ClosedBubbleHandler { get; set; }
        #endregion

        /// <summary>
        /// 0 means no pending change, 1 a change without clearing the back stack, 2 a change that
        /// clears it.
        /// </summary>
        private int isHandlePageNavigationChange;

        /// <summary>
        /// Notifies the client after an entry is removed from the underlying stack.
        /// </summary>
        internal event EventHandler<JournalEntryRemovedEventArgs> JournalEntryRemoved;
        
    }
}
