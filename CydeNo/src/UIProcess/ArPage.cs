namespace CydeNo.UIProcess
{
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using CydeNo.Navigation;
    using CydeNo.Navigation.Mapper;
    using CydeNo.OneWorld;
    using CydeNo.Services;
    using CydeNo.Services.Entities.Place;
    using CydeNo.UIComponents;
    using CydeNo.UIComponents.LiveSight;
    using CydeNo.UIProcess.Commands;
    using CydeNo.UIProcess.ModalMessage;
    using CydeNo.UIProcess.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using CydeNo.Utils;
    using Microsoft.Phone.Maps.Toolkit;
    using System.Windows.Threading;

    /// <summary>
    /// Defines a type that handles AR.
    /// </summary>
    public abstract partial class ArPage : MapListPage
    {
        #region Properties

        /// <summary>
        /// Defines the page DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PageProperty = DependencyProperty.Register("Page", typeof(FrameworkElement), typeof(ArPage), new PropertyMetadata(null));

        /// <summary>
        /// Defines the ExpandableBody property.
        /// </summary>
        public static readonly DependencyProperty ExpandableBodyProperty = DependencyProperty.Register("ExpandableBody", typeof(FrameworkElement), typeof(ArPage), new PropertyMetadata(OnExpandableBodyChanged));

        #endregion

        private bool stoppingAr = false;
        private IArViewModel arViewModel;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ArPage"/> class.
        ///       
        /// </summary>
        protected ArPage()
            : this(PageType.Normal)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArPage"/> class.
        ///       
        /// </summary>
        /// <param name="type">
        /// ArPage type of the current running Page.
        /// </param>
        protected ArPage(PageType type)
            : base(type)
        {
            InitializeComponent();
            ChildLayoutRoot.DataContext = this;

            // Initialization
            ExpandableComponent = ExpComp;
            ArViewModel = GetARViewModel();

            Loaded += OnArPageLoaded;
        }

        #endregion

        #region Overriden

        /// <summary>
        /// Called when the user navigates to this page.
        /// </summary>
        /// <param name="e">The navigation event arguments.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ArViewModel.StartLiveSightMonitoring();

            var resetDetails = false;
            var msg = NavigationMessage.Current;
            // Only messages that are not ArNavigationMessage count as new input; an
            // ArNavigationMessage is the page's own saved state and leaves the current
            // NavigationMessage unchanged.
            var isValidMessage = msg != null && !(msg is ArNavigationMessage);
            NavigationMessage = isValidMessage ? msg : NavigationMessage;

            if (isValidMessage && InArMapMode)
            {
                // We are getting new state on AR page (e.g. mobile to mobile, cli, navFrom, ...)
                resetDetails = true;
                StopLiveSight();
            }
            if (e != null && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                // Not for restoring UserState because in that case
                //  it's the journal which is in charge
                var navigationMessage = this.NavigationMessage as MapNavigationMessage;
                if (navigationMessage != null)
                {
                    // -1 is set only on a fresh navigation; back navigation keeps the zoom saved
                    // in the journal.
                    navigationMessage.ZoomLevel = -1;
                }
            }

            // This will handle the state restoring
            base.OnNavigatedTo(e);

            // After base.OnNavigatedTo the message can still be null; a default
            // ArNavigationMessage with empty ArData ensures the following steps and
            // GetStateMessage always find one.
            this.NavigationMessage = this.NavigationMessage ?? new ArNavigationMessage(NavigationMessageType.Unknown, null, null, null) { ArData = new ArData() };
            var message = this.NavigationMessage as ArNavigationMessage;
            if (message != null)
            {
                var startAr = false;
                if (message.ArData != null)
                {
                    if (e != null && e.NavigationMode == NavigationMode.New)
                    {
                        // Using ArData may startAr on the same page due to returning from the CLI
                        startAr = message.ArData.StartInArMapMode;
                        var frame = Application.Current.GetRootFrame();
                        // With an empty back stack and the Main entry point, both AR flags are
                        // cleared on the message, but startAr keeps the value read just before, so
                        // that flag still decides the infobubble step below.
                        if (frame != null && !frame.BackStack.Any() && NokiaUriMapper.EntryPoint == AppEntrypoint.Main)
                        {
                            // Open the tile directly
                            message.ArData.InArMapMode = false;
                            message.ArData.StartInArMapMode = false;
                        }
                    }

                    // LiveSight is kept only when no new message reset the details, AR was active
                    // or its view is not None, and the page is already loaded or the navigation
                    // came from outside the app; in every other case an active AR session is
                    // stopped.
                    var isFirstTime = !resetDetails && (message.ArData.InArMapMode ||
                            this.ArViewModel.CurrentLiveSightView != ArView.None) && (this.IsLoaded ||
                            (e != null && !e.IsNavigationInitiator));
                    if (this.InArMapMode && !isFirstTime)
                    {
                        this.StopLiveSight();
                    }
                }

                this.ArViewModel.PlacesResults = message.PlacesResults ?? this.ArViewModel.PlacesResults;
                this.ArViewModel.HeaderText = message.HeaderText ?? this.ArViewModel.HeaderText;

                // The infobubble call is queued with BeginInvoke so that it runs after the state
                // is set, keeping the LiveSight component from being created in the middle of it.
                if (!startAr)
                {
                    // Dispatcher.BeginInvoke: force to skip the current workflow. 
                    // By this, we are avoiding to create the liveSight component during
                    // the set state. 
                    this.Dispatcher.BeginInvoke(async () =>
                    {
                        await MapService.Current.HandleMyPositionInfobubbleInitialState(
                              SettingsService.Current.ApplicationSettings.ShowArInfobubbleAtStartup || message.Tracking);
                    });
                }
            }

            if (this.ExpandableComponent != null)
            {
                // Re-applies the component's current open state with every flag off and -1, so its
                // layout matches the restored state.
                this.ExpandableComponent.SetOpen(this.ExpandableComponent.IsOpen, false, false, false, false, false, -1);
            }

            // Resumes a LiveSight that was visible and only suspended, for example after a
            // cancelled share; playback mode is left alone.
            if (this.IsLoaded && this.InArMapMode && this.ArViewModel.IsLiveSightVisible && !this.IsArInPlaybackMode)
            {
                // Since we don't have a proper state machine, we can end up here when
                //  the LS was visible, coming from an ExpandableComponent sharing, there 
                //  was a cancellation and we come back. In this case, we need to resume
                //  (similar to the case when we are coming from a suspend in the suspend 
                //  all case)
                this.ArViewModel.ResumeLiveSight();
            }
        }

        /// <summary>
        /// Called when a page is no longer the active page in a frame.
        /// </summary>
        /// <param name="e">The navigation event arguments.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.ArViewModel.StopLiveSightMonitoring();
            // The Loaded handler is removed here too, since the page may leave before Loaded ever
            // fired; the handler also removes itself once it runs.
            this.Loaded -= this.OnArPageLoaded;
            this.ArViewModel.CancelPlacesHandling();

            // stoppingAr is set while the view model reports StoppingLiveSightView; a stop already
            // in progress is finished here, otherwise LiveSight is only suspended so OnNavigatedTo
            // can resume it.
            if (this.stoppingAr)
            {
                this.stoppingAr = false;
                this.ArViewModel.StopLiveSight();
            }
            else if (!this.IsArInPlaybackMode)
            {
                this.ArViewModel.SuspendLiveSight();
            }

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Called when backkey is pressed on a page.
        /// </summary>
        /// <param name="e">The cancel event args</param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (e == null || e.Cancel)
            {
                return;
            }

            // While the compass alignment overlay is shown, the back key is ignored entirely and
            // not even the base handler runs.
            if (this.ArViewModel.IsLiveSightStarted && MapService.Current.OverlayPresenter != null &&
                MapService.Current.OverlayPresenter.Content is CompassOverlay)
            {
                // Ignore backkey pressed on AugmentAlignPage
                return;
            }

            base.OnBackKeyPress(e);

            if (this.InArMapMode)
            {
                if (this.ArViewModel.IsArInPlaybackMode)
                {
                    MapService.Current.MapControl.OnBackKeyPress(e);
                    e.Cancel = true;
                }
                else
                {
                    this.ArViewModel.CancelPlacesHandling();
                    var isLsVisible = this.ArViewModel.IsLiveSightVisible;
                    if (isLsVisible && this.ArViewModel.IsLiveSightStarted)
                    {
                        // The map control gets the first chance at the key; if it cancels the
                        // event, AR stays open.
                        MapService.Current.MapControl.OnBackKeyPress(e);
                        if (e.Cancel)
                        {
                            return;
                        }
                    }

                    // A tile deep link whose startup URI is not handled yet leaves the app on back
                    // instead of closing AR, so Cancel is reset before the base handler runs
                    // again.
                    var isStartupDeepLink = NokiaUriMapper.StartupUriHandled == false &&
                                            NokiaUriMapper.EntryPoint == AppEntrypoint.Tile;
                    if (isStartupDeepLink)
                    {
                        e.Cancel = false;
                        base.OnBackKeyPress(e);
                        return;
                    }

                    // Exit from AR with animation if AR is visible.
                    this.StopLiveSight(isLsVisible);

                    // First press will cancel the places, second one will exit from the AR page
                    if (!this.ArViewModel.IsLiveSightStarted)
                    {
                        // If LiveSight is not running, the first press only clears the places and
                        // stays on the page while results exist; a later press with no results
                        // leaves the page.
                        e.Cancel = this.ArViewModel.HasPlacesResults;
                    }
                    else
                    {
                        // If LiveSight is still running, navigation is held while StopLiveSight
                        // reports that a stop is underway.
                        e.Cancel = this.stoppingAr;
                    }
                }
            }
        }

        /// <summary>
        /// Called when a journal entry is removed.
        /// </summary>
        /// <param name="e">The panel event arguments.</param>
        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            // The journal entry is gone for good, so handlers, LiveSight, bindings and the view
            // model are all released; the page is not used after this.
            this.Loaded -= this.OnArPageLoaded;
            this.UnbindEvents();
            this.StopLiveSight();

            this.DataContext = null;
            this.ArPageLayoutRoot.DataContext = null;
            this.ChildLayoutRoot.DataContext = null;
            ReleaseArViewModel();
            base.OnRemovedFromJournal(e);
        }

        protected override void BindEvents()
        {
            base.BindEvents();

            var map = MapService.Current.MapControl;
            if (map == null)
            {
                return;
            }

            map.Dimmer.Tap += this.OnMapDimmerTapped;
        }

        protected override void UnbindEvents()
        {
            base.UnbindEvents();

            var map = MapService.Current.MapControl;
            if (map == null)
            {
                return;
            }

            map.Dimmer.Tap -= this.OnMapDimmerTapped;
        }

        protected override NavigationMessage GetStateMessage()
        {
            var originalMessage = this.NavigationMessage as ArNavigationMessage;
            var pageState = (int)NavigationMessageType.Unknown;
            var expComponentData = this.ExpandableComponent != null ? this.ExpandableComponent.SaveState() : null;
            // Only the AR flags are saved; pageState is always Unknown, so the saved message is
            // recognised as the page's own state in OnNavigatedTo.
            var arData = new ArData()
                        {
                         InArMapMode = this.InArMapMode,
                         StartInArMapMode = originalMessage != null && 
                             originalMessage.ArData != null && 
                             originalMessage.ArData.StartInArMapMode,
                        };
            var message = new ArNavigationMessage((NavigationMessageType)pageState, null, expComponentData, arData)
            {
                PlacesResults = this.ArViewModel.PlacesResults,
                HeaderText = this.ArViewModel.HeaderText
            };
            
            return message;
        }

        protected override void ApplyMapState(bool applyBubbleData = true)
        {
            var arNavigationMessage = this.NavigationMessage as ArNavigationMessage;
            if (arNavigationMessage != null && arNavigationMessage.ArData != null)
            {
                // DON'T remember ZoomLevel, NOR apply bubble on ArPage if positioned in AR
                if (arNavigationMessage.ArData.InArMapMode || arNavigationMessage.ArData.StartInArMapMode)
                {
                    applyBubbleData = false;
                }
            }

            base.ApplyMapState(applyBubbleData);
        }

        #endregion

        #region Virtual Methods
        /// <summary>
        /// The map dimmer is tapped
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnMapDimmerTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (this.InArMapMode)
            {
                this.StopLiveSight(false);
            }
        }

        /// <summary>
        /// Bind the button to an ArViewModel property
        /// </summary>
        protected void SetEnabledPropertyBinding(BindableApplicationBarIconButton button, string property)
        {
            // A binding that already exists is kept, so calling this again for the same button
            // does nothing.
            if (button != null && button.GetBindingExpression(BindableApplicationBarIconButton.IsEnabledProperty) == null)
            {
                button.SetBinding(BindableApplicationBarIconButton.IsEnabledProperty, new Binding(property) { Source = this.ArViewModel });
            }
        }
        #endregion

        #region Methods

        #region Static

        private static void OnExpandableBodyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var page = (ArPage)sender;
            var body = args.NewValue as FrameworkElement;
            // The cast throws on any sender other than an ArPage; a null new body leaves the
            // current BodyContent in place.
            if (page != null && body != null)
            {
                page.ExpandableComponent.BodyContent = body;
            }
        }

        #endregion

        /// <summary>
        /// Get AR viewmodel
        /// </summary>
        /// <returns>An IARViewModel instance</returns>
        private IArViewModel GetARViewModel()
        {
            return this.GetViewModel();
        }

        /// <summary>
        /// Get viewmodel
        /// </summary>
        /// <returns>An IARViewModel instance</returns>
        protected abstract IArViewModel GetViewModel();

        /// <summary>
        /// Handle OnArPageLoaded event
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void OnArPageLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.OnArPageLoaded;
            this.IsLoaded = true;

            // The component is searched for in the visual tree only when the constructor did not
            // assign one.
            this.ExpandableComponent = this.ExpandableComponent ?? UIComponents.Helper.UIHelpers.FindUIElement(this, typeof(ExpandableComponent)) as ExpandableComponent;
            this.ArViewModel.ExpandableComponent = this.ExpandableComponent;

            var arNavigationMessage = this.NavigationMessage as ArNavigationMessage;
            if (arNavigationMessage != null && arNavigationMessage.ArData != null && (arNavigationMessage.ArData.InArMapMode || arNavigationMessage.ArData.StartInArMapMode))
            {
                // StartLiveSight is queued a second time so the layout is updated after the
                // navigation message state has been set.
                if (!this.InArMapMode)
                {
                    // This second dispatch is necessary to get the layout updated after setting the navigation message state
                    Deployment.Current.Dispatcher.BeginInvoke(this.ArViewModel.StartLiveSight);
                }
            }
        }

        /// <summary>
        /// Handle OnViewModelPropertyChanged event
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = sender as IArViewModel;
            if (e.PropertyName == "CurrentLiveSightView" && viewModel != null && viewModel.InArMapMode)
            {
                switch (viewModel.CurrentLiveSightView)
                {
                    case ArView.StoppingLiveSightView:
                        this.stoppingAr = true;
                        break;
                    case ArView.None :
                        this.stoppingAr = false;

                        // If the LiveSight view reaches None while still visible and the page was
                        // opened directly in AR, the AR flags are cleared and the app goes back,
                        // because a page started in AR has no map state of its own to return to.
                        if (this.ArViewModel.IsLiveSightVisible)
                        {
                            var arNavigationMessage = this.NavigationMessage as ArNavigationMessage;
                            if (arNavigationMessage != null && arNavigationMessage.ArData != null && arNavigationMessage.ArData.StartInArMapMode)
                            {
                                arNavigationMessage.ArData.StartInArMapMode = false;
                                arNavigationMessage.ArData.InArMapMode = false;
                                arNavigationMessage.ArData.UseAroundMeRequest = false;

                                var map = MapService.Current.MapControl;
                                if (map != null)
                                {
                                    // Resets the bottom margin the AR view reserved on the hidden
                                    // map before leaving.
                                    map.HiddenMapMarginBottom = 0;
                                }

                                GoBack();
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Dispose AR ViewModel.
        /// </summary>
        private void ReleaseArViewModel()
        {
            // The first call from the ArViewModel setter comes before any view model exists, so
            // null just means there is nothing to release.
            if (this.arViewModel == null)
            {
                return;
            }

            this.arViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
            this.arViewModel.Dispose();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Goes to the previous page
        /// </summary>
        internal static void GoBack()
        {
            Application.Current.GoBack(true);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Stops the LiveSight
        /// </summary>
        /// <param name="animate">True to animate</param>
        internal virtual void StopLiveSight(bool animate = false)
        {
            if (!this.InArMapMode)
            {
                return;
            }

            // Runs on the UI thread because the view model and the message are changed by calls
            // from other contexts too.
            this.Dispatcher.EnsureSync(() =>
            {
                var wasLiveSightVisible = this.ArViewModel.IsLiveSightVisible;
                var message = this.NavigationMessage as ArNavigationMessage;
                // Animates only when asked to, when LiveSight was visible and when the expandable
                // component is closed.
                this.ArViewModel.StopLiveSight(wasLiveSightVisible && animate && !this.ExpandableComponent.IsOpen);
                //// Force StopLiveSight for restoring page
                if (wasLiveSightVisible && Application.Current.GetCurrentPage() is ArPage && message != null && message.ArData != null 
                    && message.ArData.StartInArMapMode)
                {
                    GoBack();
                }

                if (message == null || message.ArData == null)
                {
                    return;
                }

                // Clearing the flags stops a later restore or Loaded handler from starting AR
                // again.
                message.ArData.InArMapMode = false;
                message.ArData.StartInArMapMode = false;
                message.ArData.UseAroundMeRequest = false;
            });
        }

        /// <summary>
        /// Stops the AR mode with a possible animation
        /// </summary>
        /// <param name="contextChangeCommand">The context change command</param>
        /// <param name="parameter">The parameter to send to the context change</param>
        internal void StopArMode(ContextChangeCommand contextChangeCommand, object parameter)
        {
            // Only a LiveSightViewModelBase can stop AR mode; with any other view model the call
            // does nothing.
            var viewModel = this.ArViewModel as LiveSightViewModelBase;
            if (viewModel != null)
            {
                viewModel.StopArMode(contextChangeCommand, parameter);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the page of the component.
        /// </summary>
        public FrameworkElement Page
        {
            get { return (FrameworkElement)this.GetValue(PageProperty); }
            set { this.SetValue(PageProperty, value); }
        }

        /// <summary>
        /// Gets the body that is displayed in the header of the epandable control.
        /// </summary>
        public FrameworkElement ExpandableBody
        {
            get { return (FrameworkElement)this.GetValue(ExpandableBodyProperty); }
            set { this.SetValue(ExpandableBodyProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the page is in Ar Map Mode.
        /// </summary>
        internal bool InArMapMode
        {
            get { return this.ArViewModel.InArMapMode; }
        }

        /// <summary>
        /// Gets a value indicating whether the page is in play back mode.
        /// </summary>
        internal bool IsArInPlaybackMode
        {
            get { return this.ArViewModel.IsArInPlaybackMode; }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether the page is loaded.
        /// </summary>
        protected bool IsLoaded { get; set; }

        protected IArViewModel ArViewModel
        {
            get
            {
                return this.arViewModel;
            }

            // Assigning a view model releases the previous one, moving its PropertyChanged handler
            // and disposing it; the value must not be null because it is used right away.
            private set
            {
                this.ReleaseArViewModel();
                this.arViewModel = value;
                this.arViewModel.ExpandableComponent = this.ExpandableComponent;
                this.arViewModel.PropertyChanged += this.OnViewModelPropertyChanged;
                // The root grid binds to the view model, while ChildLayoutRoot binds to the page
                // itself in the constructor.
                this.ArPageLayoutRoot.DataContext = this.arViewModel;
            }
        }

        #endregion
    }
}
