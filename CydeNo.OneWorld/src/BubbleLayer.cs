using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Layer holding and displaying info bubbles. Info bubble is map object above which user or application data is shown.
    /// It is always positioned at a map geocoordinates and is anchored by its bottom.
    /// </summary>
    internal class BubbleLayer
    {
        /// <summary>
        /// The default duration of the animation.
        /// </summary>
        private const int DefaultDuration = 175;
        /// <summary>
        /// The default starting angle for the animation.
        /// </summary>
        private const double DefaultFrom = 90;
        /// <summary>
        /// The default end angle for the animation.
        /// </summary>
        private const double DefaultTo = 0;

        /// <summary>
        /// A reference to the <see cref="Map"/> instance owning the layer.
        /// </summary>
        private readonly Map map;
        /// <summary>
        /// A container holding all info bubbles and marker shown on the <see cref="Map"/> instance.
        /// </summary>
        private readonly Canvas infoBubbleContainer;
        /// <summary>
        /// This holds the overlays for flipping markers and for bubbles placed at a map coordinate.
        /// </summary>
        private readonly Microsoft.Phone.Maps.Controls.MapLayer mapLayer;

        /// <summary>
        /// The current info bubble interaction behavior.
        /// </summary>
        private Behavior<InfoBubble> infoBubbleBehavior;

        /// <summary>
        /// Queue for all running animation tasks.
        /// </summary>
        private readonly List<TaskCompletionSource<bool>> tasksQueue = new List<TaskCompletionSource<bool>>();
        /// <summary>
        /// The actual running animation (first one from the queue)
        /// </summary>
        private TaskCompletionSource<bool> runningTask;
        /// <summary>
        /// The size at the point in time when the last animation was started.
        /// </summary>
        private Size infoBubbleSize;

        #region Events

        /// <summary>
        /// Event raised when the user taps on an info bubble.
        /// </summary>
        public event InfoBubbleTapEventHandler InfoBubbleTap;
        /// <summary>
        /// Event raised when the visibility state of the info bubble is about to change.
        /// </summary>
        public event EventHandler<InfoBubbleStatusEventArgs> InfoBubbleOpenStateChanging;
        /// <summary>
        /// Event raised when the visibility state of the info bubble has been changed.
        /// </summary>
        public event EventHandler<InfoBubbleStatusEventArgs> InfoBubbleOpenStateChanged;
        /// <summary>
        /// Event raised when the info bubble arround the current map center has been opened.
        /// </summary>
        internal event EventHandler<InfoBubbleStatusEventArgs> StaticPanAndScanBubbleOpened;
        
        #endregion

        /// <summary>
        /// The layer subscribes to map gestures and adds its canvas and map layer in the
        /// constructor. Nothing in the shown code unsubscribes them.
        /// </summary>
        public BubbleLayer(Map map)
        {
            this.map = map;
            infoBubbleContainer = new Canvas();
            this.map.VisualRoot.Children.Add(infoBubbleContainer);
            this.map.Hold += OnMapHold;
            this.map.Tap += OnMapTap;
            this.map.ObjectTap += OnObjectTap;

            mapLayer = new Microsoft.Phone.Maps.Controls.MapLayer();
            this.map.AddLayer(mapLayer);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~BubbleLayer()
        {
        }

        internal InfoBubble InfoBubble { get; private set; }

        /// <summary>
        /// Queue animated removal of an existing info bubble and add new one.
        /// </summary>
        /// <param name="data">
        ///     Object to anchor info bubble to.
        /// </param>
        /// <param name="useAnimation">
        ///     Determines whether non-static content is animated or not.
        /// </param>
        /// <param name="behavior">
        ///     The <see cref="Behavior{InfoBubble}"/> that determines bubble interactions. Passing <see langref="null"/>
        ///     will result in the default interactions according to the data object passed.
        /// </param>
        /// <returns>
        ///     Returns <see cref="Task"/> that completes when the info bubble has been shown.
        /// </returns>
        public async Task ShowInfoBubble(IFlippable data, bool useAnimation = true, Behavior<InfoBubble> behavior = null)
        {
            // Routing through the queue makes the show wait for the current show or hide to
            // finish, and it cancels any request still waiting.
            await RunSerialized(async () => await InternalShowInfoBubble(data, useAnimation, behavior, false));
        }

        /// <summary>
        /// Queue animated removal of an existing info bubble.
        /// </summary>
        /// <param name="useAnimation">Determines whether non-static content is animated or not.</param>
        /// <returns>
        ///     Returns <see cref="Task"/> that awaits the result as <see cref="bool"/>.
        /// </returns>
        public async Task<bool> HideInfoBubble(bool useAnimation = true)
        {
            await RunSerialized(async () => await InternalHideInfoBubble(useAnimation));
            // This always returns true, even when the request was cancelled in the queue or there
            // was no bubble to hide.
            return true;
        }

        /// <summary>
        /// Show an address info bubble at the passed coordinates and move the map center there.
        /// </summary>
        /// <param name="animate">Determines whether the map move and the bubble are animated.</param>
        /// <param name="moveToCoord">Coordinates to show the bubble at.</param>
        internal async Task ShowPanAndScanBubble(bool animate, GeoCoordinate moveToCoord)
        {
            // The hide here is not animated and does not go through the queue. Callers must
            // already hold the queue, as OnMapHold does, or accept that it runs concurrently.
            await InternalHideInfoBubble(false);

            if (moveToCoord == null || moveToCoord.IsUnknown)
            {
                return;
            }

            RevGeoInfoBubbleData data = new RevGeoInfoBubbleData(this.map.LocationSource, this.map.Settings);
            data.Location = moveToCoord;
            data.BubbleLayer = this;

            // The handler removes itself on its first call, so it fires for one view change only.
            // It is declared first so the lambda can refer to itself.
            EventHandler<MapViewChangedEventArgs> afterCenterChanged = null;
            afterCenterChanged = (s, e) =>
            {
                this.map.ViewChanged -= afterCenterChanged;

                if (this.InfoBubble == null)
                {
                    return;
                }

                Image snapshot = null;

                // WriteableBitmap needs positive pixel sizes, so a bubble not yet measured is not
                // snapshotted. The (int) casts truncate, so a 120.7 x 80.4 bubble becomes a 120 x
                // 80 bitmap.
                if (this.InfoBubble.Width > 0 && this.InfoBubble.Height > 0)
                {
                    WriteableBitmap bitmap = new WriteableBitmap((int)this.InfoBubble.Width, (int)this.InfoBubble.Height);

                    bitmap.Render(this.InfoBubble, null);

                    bitmap.Invalidate();

                    snapshot = new Image();

                    snapshot.Source = bitmap;

                    Canvas.SetLeft(snapshot, this.map.VisualRoot.ActualWidth * this.map.TransformCenter.X - this.InfoBubble.Width * this.InfoBubble.RenderTransformOrigin.X);
                    Canvas.SetTop(snapshot, this.map.VisualRoot.ActualHeight * this.map.TransformCenter.Y - this.InfoBubble.Height * this.InfoBubble.RenderTransformOrigin.Y);

                    // The live bubble is swapped for a static image of itself. This hides the
                    // moment when the bubble leaves the map layer and goes into the screen-fixed
                    // canvas.
                    this.infoBubbleContainer.Children.Clear();
                    
                    this.infoBubbleContainer.Children.Add(snapshot);
                }

                this.InfoBubble.Opacity = 0;

                // From now on the bubble sits in the canvas at the transform center, so map
                // overlay moves must no longer reposition it.
                this.InfoBubble.LocationChanged -= this.OnLocationChanged;

                // Removing the handler before adding it keeps it subscribed only once when this
                // path runs more than once for the same bubble.
                this.InfoBubble.SizeChanged -= this.OnInfoBubbleSizeChanged;
                this.InfoBubble.SizeChanged += this.OnInfoBubbleSizeChanged;

                // This is deferred through the dispatcher so the snapshot renders before the map
                // layer is emptied. InfoBubble is checked again because a hide may have run in the
                // meantime.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // RemoveAll clears every overlay in the map layer, including marker overlays
                    // whose animations are still running.
                    this.mapLayer.RemoveAll();

                    if (snapshot != null)
                    {
                        this.infoBubbleContainer.Children.Remove(snapshot);
                    }

                    if (this.InfoBubble == null)
                    {
                        return;
                    }

                    this.InfoBubble.Opacity = 1;

                    // Adding an element that already has this parent would throw, so the add runs
                    // only when the bubble is missing.
                    if (!this.infoBubbleContainer.Children.Contains(this.InfoBubble))
                    {
                        this.infoBubbleContainer.Children.Add(this.InfoBubble);
                    }

                    this.infoBubbleSize = Size.Empty;
                    this.PlaceStaticPanAndScanBubble(this.InfoBubble);

                    this.RaiseStaticPanAndScanBubbleOpenedEvent(data, animate);
                });
            };

            // When a subscriber sets Handled, nothing opens and the map does not move.
            // InternalShowInfoBubble skips its own Opening event for the pan-and-scan behavior, so
            // this event is raised once.
            if (this.RaiseStateChangingEvent(InfoBubbleStatusEventArgs.Status.Opening, data, true))
            {
                return;
            }

            await InternalShowInfoBubble(data, animate, new PanAndScanInfoBubbleBehavior(this.map, this.map.LocationSource), true);

            // With no animation, or when the map is already centered there, no ViewChanged is
            // awaited. The handler is called directly with null arguments, which it ignores.
            if (!animate || this.map.Center == moveToCoord)
            {
                this.map.Center = moveToCoord;

                afterCenterChanged(null, null);
            }
            else
            {
                if (this.InfoBubble != null)
                {
                    // While the map pans, the bubble shows its loading state. The snapshot and
                    // canvas placement follow once the view change ends.
                    this.InfoBubble.ContentState = "Loading";
                }

                this.map.ViewChanged += afterCenterChanged;

                this.map.SetView(MapAnimationKind.Linear, moveToCoord, this.map.ZoomLevel, this.map.Heading);
            }
        }

        private static System.Windows.Size GetMarkerSize(ImageData imageData, System.Windows.Media.Imaging.BitmapSource image)
        {
            double a = ScreenHelper.CurrentToWvgaScale;

            System.Windows.Size b = imageData.Size;

            // An explicit size in the image data takes priority. The bitmap's pixel size is used
            // only when that size is empty.
            if (!b.IsEmpty)
            {
                // Sizes are scaled back to the WVGA reference and rounded up. For example, with a
                // scale of 1.5 a 45 x 61 size gives 30 x 41.
                return new System.Windows.Size(System.Math.Ceiling(b.Width / a), System.Math.Ceiling(b.Height / a));
            }

            return new System.Windows.Size(System.Math.Ceiling((double)image.PixelWidth / a), System.Math.Ceiling((double)image.PixelHeight / a));
        }

        /// <summary>
        /// Run the passed delegate in a task. Only one task can be run at any given moment, others will wait in queue
        /// or they can be cancelled.
        /// </summary>
        /// <param name="action">Delegate to run.</param>
        private async Task RunSerialized(Func<Task> action)
        {
            if (action == null)
            {
                return;
            }

            // Cancel every queued request except the running one, so a newer request replaces any
            // that are still waiting. Each waiter wakes when the running task completes and then
            // skips its action because it was cancelled.
            foreach (TaskCompletionSource<bool> waitingTask in this.tasksQueue.Where(this.IsNotRunningTask))
            {
                waitingTask.TrySetCanceled();
            }

            TaskCompletionSource<bool> taskSource = new TaskCompletionSource<bool>();

            this.tasksQueue.Add(taskSource);

            try
            {
                if (this.runningTask != null)
                {
                    // Several requests queued behind the same running task all wake together. Only
                    // those not cancelled meanwhile go on to run their action.
                    await this.runningTask.Task;
                }

                // A request cancelled while it waited returns here without running its action. The
                // finally block still removes it from the queue.
                if (!taskSource.Task.IsCanceled)
                {
                    this.runningTask = taskSource;

                    await action();
                }
            }
            finally
            {
                this.tasksQueue.Remove(taskSource);

                // The running slot is cleared only by the request that holds it.
                if (this.runningTask == taskSource)
                {
                    this.runningTask = null;
                }

                // TrySetResult is used because the source may already be cancelled. Completing it
                // releases any request waiting on it as the running task.
                taskSource.TrySetResult(true);
            }
        }

        /// <summary>
        /// Show info bubble without checking the ignore p&s setting.
        /// </summary>
        /// <param name="data">An entry that provides info bubble data and holds its geocoordinates.</param>
        /// <param name="useAnimation">A flag that indicates if the animation should be used or not. By default the value is <see langword="true"/>.</param>
        /// <param name="behavior">The <see cref="Behavior{InfoBubble}"/> that determines bubble interactions. Passing <see langref="null"/>
        ///     will result in the default interactions according to the data object passed.</param>
        /// <param name="ignorePanAndScan">True if we should ignore ignorepanandscan. This is the case when we open p&s inside the method.</param>
        private async Task InternalShowInfoBubble(IFlippable data, bool useAnimation = true, Behavior<InfoBubble> behavior = null, bool ignorePanAndScan = false)
        {
            // Showing the data already on display does nothing. This also means no Opening or
            // Opened events are raised.
            if (this.InfoBubble != null && this.InfoBubble.Data != null && this.InfoBubble.Data.Equals((IMapObject)data))
            {
                return;
            }

            if (this.InfoBubble != null)
            {
                await InternalHideInfoBubble(false);
            }

            if (data == null || data.Location == null || data.Location.IsUnknown)
            {
                return;
            }

            PositionInfoBubbleData positionData = data as PositionInfoBubbleData;

            if (positionData != null)
            {
                positionData.Settings = this.map.Settings;
            }

            if (data is MyPositionInfoBubbleData)
            {
                behavior = new MyPosInfoBubbleBehavior(this.map, this.map.LocationSource);

                // The position data is cloned, so the bubble holds its own copy and not the
                // caller's instance.
                data = ((MyPositionInfoBubbleData)data).Clone();
            }
            else if (data is RevGeoInfoBubbleData)
            {
                // A reverse-geocode request tied to the map center is redirected to the
                // pan-and-scan path, unless a different behavior was given. The ignorePanAndScan
                // flag stops that path from recursing back here.
                if (!ignorePanAndScan && ((RevGeoInfoBubbleData)data).UseMapCenter && (behavior == null || behavior is PanAndScanInfoBubbleBehavior))
                {
                    await ShowPanAndScanBubble(useAnimation, data.Location);
                    return;
                }

                behavior = behavior ?? new RevGeoInfoBubbleBehavior(this.map, this.map.LocationSource);
            }

            if (this.InfoBubble != null)
            {
                // In practice InfoBubble is null here, because the earlier hide cleared it.
                this.InfoBubble.Dispose();
            }

            // The pan-and-scan path has already raised Opening itself, so raising it again here
            // would report the open twice.
            if (!(behavior is PanAndScanInfoBubbleBehavior) && this.RaiseStateChangingEvent(InfoBubbleStatusEventArgs.Status.Opening, data, useAnimation))
            {
                return;
            }

            InfoBubble newBubble = new InfoBubble(this.map.InfoBubbleTemplateResolver);

            newBubble.Data = data;
            newBubble.Location = data.Location;

            this.InfoBubble = newBubble;

            this.InfoBubble.InfoBubbleTap += this.OnInfoBubbleTapped;
            this.InfoBubble.LocationChanged += this.OnLocationChanged;

            if (this.map != null && !(behavior is PanAndScanInfoBubbleBehavior))
            {
                // The handler is created anew here and again when it is removed. Removal still
                // works because delegates with the same target and method compare equal.
                this.map.CenterChanged += new MapCenterChangedEventHandler(this.OnMapCenterChanged);
            }

            if (data is BubbleMarker && !((BubbleMarker)data).IsMarkerVisibleWhenOpened)
            {
                // A marker that must be hidden while its bubble is open flips out before the
                // bubble flips in.
                await SetMarkerVisible(data as BubbleMarker, false, useAnimation);
            }

            if (this.infoBubbleBehavior != null)
            {
                this.infoBubbleBehavior.Detach();
            }

            if (behavior != null)
            {
                this.infoBubbleBehavior = behavior;
                this.infoBubbleBehavior.Attach(this.InfoBubble);
            }

            await SetBubbleVisible(this.InfoBubble, true, useAnimation);

            this.RaiseStateChangedEvent(InfoBubbleStatusEventArgs.Status.Opened, data, useAnimation);
        }

        /// <summary>
        /// Remove existing info bubble without checking the ignore p&s setting.
        /// </summary>
        /// <param name="useAnimation">A flag that indicates if the animation should be used or not.</param>
        private async Task InternalHideInfoBubble(bool useAnimation = true)
        {
            if (this.InfoBubble == null)
            {
                return;
            }

            if (this.InfoBubble.Data != null)
            {
                this.RaiseStateChangingEvent(InfoBubbleStatusEventArgs.Status.Closing, this.InfoBubble.Data, useAnimation);
            }

            if (this.infoBubbleContainer.Children.Count > 0)
            {
                // Index 0 is the pan-and-scan bubble or its snapshot, since that path clears the
                // canvas before adding a single child.
                this.infoBubbleContainer.Children.RemoveAt(0);
            }

            if (this.infoBubbleBehavior != null)
            {
                this.infoBubbleBehavior.Detach();
                this.infoBubbleBehavior = null;
            }

            if (this.map != null)
            {
                this.map.CenterChanged -= new MapCenterChangedEventHandler(this.OnMapCenterChanged);
            }

            InfoBubble bubbleToRemove = this.InfoBubble;
            // InfoBubble is cleared before the awaits below, so handlers that run while the
            // animation plays see no open bubble.
            this.InfoBubble = null;

            IFlippable oldData = bubbleToRemove == null ? null : bubbleToRemove.Data;

            if (bubbleToRemove != null)
            {
                bubbleToRemove.LocationChanged -= this.OnLocationChanged;

                bubbleToRemove.InfoBubbleTap -= this.OnInfoBubbleTapped;

                bubbleToRemove.SizeChanged -= this.OnInfoBubbleSizeChanged;

                BubbleMarker marker = oldData as BubbleMarker;

                // The marker is hidden without animation before the bubble flips out. Then, after
                // the bubble is gone, it flips back in.
                if (marker != null && !marker.IsMarkerVisibleWhenOpened)
                {
                    await SetMarkerVisible(marker, false, false);
                }

                await SetBubbleVisible(bubbleToRemove, false, useAnimation);

                if (marker != null)
                {
                    // A marker that stayed visible is only re-set, without animation. One that was
                    // hidden flips back in.
                    if (marker.IsMarkerVisibleWhenOpened)
                    {
                        await SetMarkerVisible(marker, true, false);
                    }
                    else
                    {
                        await SetMarkerVisible(marker, true, useAnimation);
                    }
                }

                bubbleToRemove.Dispose();
            }

            this.RaiseStateChangedEvent(InfoBubbleStatusEventArgs.Status.Closed, oldData, useAnimation);
        }

        /// <summary>
        /// Switch the currently visible info bubble to first one at passed picking result.
        /// </summary>
        /// <param name="marker">
        ///     Marker to switch bubble to.
        /// </param>
        private async Task SwitchInfoBubble(IMapObject marker)
        {
            if (InfoBubble != null && InfoBubble.Data != null)
            {
                if (InfoBubble.Data.Equals(marker))
                {
                    return;
                }
                // The old bubble closes instantly, without animation, so the new one can flip in
                // straight away. Its behavior is replaced later in InternalShowInfoBubble.
                var bubbleToRemove = InfoBubble;
                InfoBubble = null;
                IFlippable oldData = bubbleToRemove.Data;
                RaiseStateChangingEvent(InfoBubbleStatusEventArgs.Status.Closing, oldData, false);

                await SetBubbleVisible(bubbleToRemove, false, false);
                await SetMarkerVisible(oldData as BubbleMarker, true, false);

                bubbleToRemove.Dispose();
                RaiseStateChangedEvent(InfoBubbleStatusEventArgs.Status.Closed, oldData, false);
            }
            // Objects that are not IFlippable only close the current bubble; no new bubble opens.
            if (marker is IFlippable)
            {
                await InternalShowInfoBubble(marker as IFlippable, true, null, false);
            }
        }

        /// <summary>
        /// Event handler for tap on map object. Switch the currently showing info bubble to the tapped map object.
        ///   Only switch when current bubble is removed and the new one was successuflly added.
        ///   Queue the operation to prevent to be called concurrently.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="eventArgs">Event args.</param>
        private async void OnObjectTap(object sender, MapObjectTappedEventArgs eventArgs)
        {
            // Only taps that start on the map itself are handled, and only when no one else has
            // handled them yet.
            if (eventArgs == null || eventArgs.MapObject == null || eventArgs.Handled || eventArgs.TapOrigin != CydeNo.OneWorld.Entities.MapObjectTapOrigin.Map)
            {
                return;
            }

            // Marking the tap handled here stops the map tap that follows from hiding the bubble
            // that is about to open.
            eventArgs.Handled = true;

            await RunSerialized(async () => await SwitchInfoBubble(eventArgs.MapObject as IFlippable));
        }

        /// <summary>
        /// Event handler for map tap. Hide the info bubble.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private async void OnMapTap(object sender, MapGestureEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            await HideInfoBubble(true);
        }

        /// <summary>
        /// Forward information bubble tapped event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event args.</param>
        private void OnInfoBubbleTapped(object sender, InfoBubbleTapEventArgs args)
        {
            // The marker is given the tap first. If it sets Handled, the public InfoBubbleTap
            // event is not raised.
            var satellite = this.InfoBubble == null ? null : this.InfoBubble.Data as BubbleMarker;

            if (satellite != null)
            {
                satellite.RaiseContentTapped(sender, args);
            }

            if (this.InfoBubbleTap != null && !args.Handled)
            {
                this.InfoBubbleTap(sender, args);
            }
        }

        /// <summary>
        /// Event handler for map hold. Show info bubble arround hold position and move map center to their location.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gestureEventArgs">Event args.</param>
        private async void OnMapHold(object sender, MapGestureEventArgs gestureEventArgs)
        {
            if (!this.map.IsLongPressEnabled || gestureEventArgs.Handled)
            {
                return;
            }

            GeoCoordinate holdPosition = this.map.ConvertViewportPointToGeoCoordinate(gestureEventArgs.Position);

            if (holdPosition.IsUnknown)
            {
                return;
            }

            await RunSerialized(async () => await ShowPanAndScanBubble(true, holdPosition));
        }

        /// <summary>
        /// Event handler for center changed event. Hide info bubble when out of visible area.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event args.</param>
        private void OnMapCenterChanged(object sender, MapCenterChangedEventArgs args)
        {
            if (this.InfoBubble == null)
            {
                return;
            }

            bool isVisible = map.IsCoordinateVisible(InfoBubble.Location);

            // Visibility is written only when it changes, which avoids extra layout work on every
            // center change.
            if ((InfoBubble.Visibility == Visibility.Collapsed && isVisible) ||
                (InfoBubble.Visibility == Visibility.Visible && !isVisible))
            {
                InfoBubble.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handler for location changed event. Update map overlay position.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event args.</param>
        private void OnLocationChanged(object sender, EventArgs args)
        {
            if (this.mapLayer == null || InfoBubble == null || InfoBubble.Location.IsUnknown)
            {
                return;
            }

            // The overlay found is the one whose content is the current bubble. A bubble placed in
            // the canvas has no overlay, so nothing moves.
            MapOverlay overlay = this.mapLayer.FirstOrDefault(t => t != null && t.Content == this.InfoBubble);

            if (overlay != null)
            {
                overlay.GeoCoordinate = InfoBubble.Location;
            }
        }

        /// <summary>
        /// Handler for a size changed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments that hold old and new size.</param>
        private void OnInfoBubbleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.PlaceStaticPanAndScanBubble(sender as FrameworkElement);
        }

        /// <summary>
        /// Place the bubble at the transform center of the map when its size has changed.
        /// </summary>
        /// <param name="bubble">Bubble to place.</param>
        private void PlaceStaticPanAndScanBubble(FrameworkElement bubble)
        {
            if (bubble == null)
            {
                return;
            }
            Size newSize = new Size(bubble.ActualWidth, bubble.ActualHeight);
            // Placement runs only when the size really changes. The size is reset when a new
            // pan-and-scan bubble enters the canvas, so each new bubble is placed.
            if (this.infoBubbleSize != newSize)
            {
                this.infoBubbleSize = newSize;
                // The bubble's origin point is lined up with the map's transform center. For
                // example, width 480 with center X 0.5 and a 200-wide bubble with origin X 0.5
                // gives left 240 - 100 = 140.
                double x = this.map.VisualRoot.ActualWidth * this.map.TransformCenter.X - bubble.ActualWidth * bubble.RenderTransformOrigin.X;
                double y = this.map.VisualRoot.ActualHeight * this.map.TransformCenter.Y - bubble.ActualHeight * bubble.RenderTransformOrigin.Y;
                Canvas.SetLeft(bubble, x);
                Canvas.SetTop(bubble, y);
            }
        }
        
        /// <summary>
        /// Show or hide an InfoBubble on the map.
        /// </summary>
        /// <param name="bubble">Info bubble to be shown</param>
        /// <param name="targetVisibility">Target visibility.</param>
        /// <param name="animate">Determines whether the change is animated.</param>
        /// <returns>Returns a task that awaits the result as a Boolean.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private async Task<bool> SetBubbleVisible(InfoBubble bubble, bool targetVisibility, bool animate)
        {
            if (bubble.Location == null)
            {
                return false;
            }

            if (this.infoBubbleContainer.Children.Count > 0)
            {
                // The canvas is emptied so that a pan-and-scan bubble or snapshot never shows
                // alongside an overlay bubble.
                this.infoBubbleContainer.Children.Clear();
            }

            // Bubble animations always use the default duration, or zero when not animated, and
            // take no before or after callbacks.
            return await this.PerformAnimation(bubble, bubble.Location, targetVisibility, false, TimeSpan.FromMilliseconds(animate ? BubbleLayer.DefaultDuration : 0), bubble.Data.AnchorOffset);
        }

        /// <summary>
        /// Show or hide a BubbleMarker on the map.
        /// </summary>
        /// <param name="marker">Marker to be shown.</param>
        /// <param name="targetVisibility">Target visibility.</param>
        /// <param name="animate">Determines whether the change is animated.</param>
        /// <returns>Returns a task that awaits the result as a Boolean.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private async Task<bool> SetMarkerVisible(BubbleMarker marker, bool targetVisibility, bool animate)
        {
            // Position markers are never animated or toggled here, and the method returns false
            // for them.
            if (marker == null || (object)marker is MyPositionInfoBubbleData)
            {
                return false;
            }

            // The real marker is hidden while the image copy flips, and it is shown again
            // afterwards only when the target is visible.
            Action beforeAnimation = () => marker.IsVisible = false;

            Action afterAnimation = () => { };

            if (targetVisibility)
            {
                afterAnimation = () => marker.IsVisible = true;
            }

            // Without animation the before and after actions run back to back. The net result is
            // visible only if the target is visible.
            if (!animate || !marker.IsMarkerAnimatable)
            {
                beforeAnimation();
                afterAnimation();

                return true;
            }

            if (marker.MarkerImage == null || marker.MarkerImage.ImageData == null || marker.MarkerImage.ImageData.Data == null)
            {
                return false;
            }

            try
            {
                // Convert Data from png to BitmapImage
                BitmapImage bitmap = new BitmapImage();
                // Any failure to decode the image falls through to the catch block, which applies
                // the final visibility without animation.
                bitmap.SetSource(new MemoryStream(marker.MarkerImage.ImageData.Data));

                // Get actual size of marker
                Size markerSize = GetMarkerSize(marker.MarkerImage.ImageData, bitmap);

                // Convert BitmapImage into Image
                Image markerImage = new Image();
                markerImage.Source = bitmap;
                markerImage.Width = markerSize.Width;
                markerImage.RenderTransformOrigin = marker.MarkerImage.RenderTransformOrigin;
                markerImage.Height = markerSize.Height;

                return await this.PerformAnimation(markerImage, marker.Location, targetVisibility, true, TimeSpan.FromMilliseconds(BubbleLayer.DefaultDuration), marker.AnchorOffset, beforeAnimation, afterAnimation);
            }
            catch (Exception)
            {
                beforeAnimation();
                afterAnimation();

                return true;
            }
        }

        /// <summary>
        /// Perform animated show or hide according to provided parameters.
        /// </summary>
        /// <param name="element">Element to animate.</param>
        /// <param name="location">Target position passed as geodegraphic coordinates.</param>
        /// <param name="targetVisibility">Target visibility.</param>
        /// <param name="isMarker">Determines if provided element is <see cref="CydeNo.OneWorld.BubbleMarker"/>.</param>
        /// <param name="duration">The duration of the animation.</param>
        /// <param name="offset">Translate transformation applied to the UI element.</param>
        /// <param name="beforeAnimation">Handler invoked before animation.</param>
        /// <param name="afterAnimation">Handler invoked after animation.</param>
        /// <returns>Returns TaskCompletionSource that awaits the result as a Boolean.</returns>
        private Task<bool> PerformAnimation(FrameworkElement element, GeoCoordinate location, bool targetVisibility, bool isMarker, TimeSpan duration, Point offset, Action beforeAnimation = null, Action afterAnimation = null)
        {
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            if (location == null || location.IsUnknown)
            {
                completionSource.SetResult(false);
                return completionSource.Task;
            }

            var overlay = new MapOverlay
            {
                GeoCoordinate = location,
                Content = element,
                PositionOrigin = element.RenderTransformOrigin
            };

            var projection = new PlaneProjection
            {
                CenterOfRotationX = targetVisibility ? BubbleLayer.DefaultFrom : BubbleLayer.DefaultTo,
                CenterOfRotationY = 1
            };

            element.Projection = projection;
            element.RenderTransform = new TranslateTransform { X = offset.X, Y = offset.Y };

            if (isMarker)
            {
                mapLayer.Add(overlay);
            }
            else
            {
                // since the new Info Bubble always refresh the Image and that is time consuming, before doing animation is better to set Opacity from normal displaying
                // value (Opacity = 0) to 1 them perform the animation.
                var oBubbles = overlay.Content as FrameworkElement;
                if (oBubbles != null)
                {
                    oBubbles.Opacity = 1d;
                }

                // The last overlay holding an InfoBubble is reused and moved, and the new overlay
                // is dropped. The element passed in is then not placed in the layer; only the
                // reused overlay's own content shows.
                int itemIndex = -1;
                for (int i = 0; i < mapLayer.Count; i++)
                {
                    if (mapLayer[i].Content is InfoBubble)
                    {
                        itemIndex = i;
                    }
                }

                if (itemIndex < 0)
                {
                    mapLayer.Add(overlay);
                }
                else if (itemIndex > -1 && itemIndex < mapLayer.Count)
                {
                    overlay = mapLayer[itemIndex];
                    overlay.GeoCoordinate = location;
                }

            }

            var firstAnimation = new DoubleAnimation
            {
                From = projection.CenterOfRotationX,
                To = targetVisibility ? DefaultTo : DefaultFrom,
                Duration = duration,
                BeginTime = TimeSpan.FromMilliseconds(0),
            };

            var storyBoard = new Storyboard();
            storyBoard.Children.Add(firstAnimation);

            Storyboard.SetTarget(firstAnimation, projection);
            Storyboard.SetTargetProperty(firstAnimation, new PropertyPath("RotationX"));

            // Markers and hiding bubbles need extra steps after the flip. Once the flip ends, plus
            // 50 ms when it has a length, opacity drops to 0 and RotationY is reset so the element
            // disappears fully.
            if (isMarker || !targetVisibility)
            {
                if (afterAnimation != null)
                {
                    // This hook runs when the flip ends. For bubbles the Completed handler below
                    // covers only showing, so a hiding bubble's after action runs here instead.
                    firstAnimation.Completed += (a, args) => afterAnimation();
                }

                var thirdAnimation = new DoubleAnimation
                {
                    From = 1d,
                    To = 0d,
                    Duration = TimeSpan.FromMilliseconds(0),
                    BeginTime = duration + TimeSpan.FromMilliseconds(duration == TimeSpan.FromMilliseconds(0) ? 0 : 50)
                };
                storyBoard.Children.Add(thirdAnimation);

                Storyboard.SetTarget(thirdAnimation, element);
                Storyboard.SetTargetProperty(thirdAnimation, new PropertyPath("(UIElement.Opacity)"));

                var secondAnimation = new DoubleAnimation
                {
                    From = firstAnimation.To,
                    To = firstAnimation.From,
                    Duration = TimeSpan.FromMilliseconds(10),
                    BeginTime = thirdAnimation.BeginTime
                };

                storyBoard.Children.Add(secondAnimation);

                Storyboard.SetTarget(secondAnimation, projection);
                Storyboard.SetTargetProperty(secondAnimation, new PropertyPath("RotationY"));
            }

            storyBoard.Completed += (a, args) =>
            {
                if (!isMarker)
                {
                    if (targetVisibility && afterAnimation != null)
                    {
                        afterAnimation();
                    }
                }

                if (isMarker || !targetVisibility)
                {
                    // Markers and hidden bubbles have their overlay removed. A shown bubble keeps
                    // its overlay.
                    this.mapLayer.Remove(overlay);
                }
                completionSource.SetResult(true);
            };
            storyBoard.Begin();

            if (beforeAnimation != null)
            {
                // The before action runs right after Begin, so the real marker is hidden only once
                // its animated copy is already in place.
                beforeAnimation();
            }

            return completionSource.Task;
        }
        #region Raising events
        /// <summary>
        /// Raise event that a bubble is about to change its visibility states and returns value that indicates if the user already handled it or not.
        /// </summary>
        /// <param name="status">
        ///     Value that specifies if the bubble will open or will close
        /// </param>
        /// <param name="infoBubbleData">Data of the current info bubble.</param>
        /// <param name="usedAnimation">Determines if animation will be used during opening/closing.</param>
        /// <returns>Returns <see langword="true"/> if the event was handled; <see langword="false"/> otherwise.</returns>
        private bool RaiseStateChangingEvent(InfoBubbleStatusEventArgs.Status status, IFlippable infoBubbleData, bool usedAnimation)
        {
            if (this.InfoBubbleOpenStateChanging != null)
            {
                InfoBubbleStatusEventArgs args = new InfoBubbleStatusEventArgs(status, infoBubbleData, usedAnimation);
                this.InfoBubbleOpenStateChanging(this, args);
                // Handled is read after all subscribers have run, so any of them can set it.
                return args.Handled;
            }

            return false;
        }

        /// <summary>
        /// Raise event that visibility states of a bubble has been changed.
        /// </summary>
        /// <param name="status">
        ///     Value that specifies if the bubble is opened or closed
        /// </param>
        /// <param name="infoBubbleData">Data of the current info bubble.</param>
        /// <param name="usedAnimation">Determines if animation was used.</param>
        private void RaiseStateChangedEvent(InfoBubbleStatusEventArgs.Status status, IFlippable infoBubbleData, bool usedAnimation)
        {
            if (this.InfoBubbleOpenStateChanged != null)
            {
                this.InfoBubbleOpenStateChanged(this, new InfoBubbleStatusEventArgs(status, infoBubbleData, usedAnimation));
            }
        }

        /// <summary>
        /// Raise event that opened info bubble arround poicenter is currently visible.
        /// </summary>
        /// <param name="infoBubbleData">Data of the info bubble.</param>
        /// <param name="usedAnimation">Determines if animation was used.</param>
        private void RaiseStaticPanAndScanBubbleOpenedEvent(IFlippable infoBubbleData, bool usedAnimation)
        {
            if (this.StaticPanAndScanBubbleOpened != null)
            {
                this.StaticPanAndScanBubbleOpened(this, new InfoBubbleStatusEventArgs(InfoBubbleStatusEventArgs.Status.Opened, infoBubbleData, usedAnimation));
            }
        }
        #endregion

        /// <summary>
        /// Check inequality to the running task source.
        /// </summary>
        /// <param name="taskSource">Object to compare to.</param>
        /// <returns>Returns <see langword="true"/> if the task source is not the running one; <see langword="false"/> otherwise.</returns>
        private bool IsNotRunningTask(TaskCompletionSource<bool> taskSource)
        {
            // Reference comparison, so every queued source except the running one matches.
            return this.runningTask != taskSource;
        }
    }
}
