/*
 * Produces and caches bitmap textures for the detail labels of AR markers. GetDetailsTextures
 * returns each marker's cached texture, or builds a new one from an ArItemDetail control showing
 * its title and distance. Every FrameworkElementTexture in that request is then laid out on one
 * offscreen canvas, rendered once and cut back into per-element pixel arrays. A marker's title
 * change marks its texture dirty and starts a DispatcherTimer; the tick re-renders all dirty
 * textures as one batch. The cache and the dirty set are shared state guarded by thisLock, and
 * Clear or Dispose empties both and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CydeNo.OneWorld.AugmentedReality.Controls;

namespace CydeNo.OneWorld
{
    public class LiveSightTextureProvider : ILiveSightTextureProvider,
        IDisposable
    {
        #region Declarations
        /// <summary>
        /// Started when a texture becomes dirty and stopped inside its own tick handler, so it
        /// fires once per batch of changes rather than repeatedly.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer markersUpdateTimer;
        /// <summary>
        /// May be null. In that case every distance string is empty.
        /// </summary>
        private readonly ILocationSource locationSource;
        /// <summary>
        /// Created only when settings are supplied. When it stays null, distances are also blank.
        /// </summary>
        private readonly DistanceValueConverter distanceValueConverter;

        /// <summary>
        /// Serialises access to the cache and dirty dictionaries, and to timer start and stop
        /// around them.
        /// </summary>
        private readonly object thisLock = new Object();
        /// <summary>
        /// Marker-to-texture cache. An entry lives until that marker is cleared, the whole provider
        /// is cleared, or GetDetailsTextures is called with null.
        /// </summary>
        private readonly Dictionary<IMarker, Texture> item2DetailTexture = new Dictionary<IMarker, Texture>();
        /// <summary>
        /// Markers waiting for re-render, with the texture to redraw. A marker appears at most
        /// once, and the set is emptied on each tick.
        /// </summary>
        private readonly Dictionary<IMarker, FrameworkElementTexture> detailDirtyMarkers = new Dictionary<IMarker, FrameworkElementTexture>();

        private bool textureUpdateSuspended;
        #endregion declarations

        #region Constructors
        /// <summary>
        /// Without a location source or settings, labels show only titles.
        /// </summary>
        public LiveSightTextureProvider() : this((ILocationSource)null, (IMapSettings)null)
        {
        }

        public LiveSightTextureProvider(ILocationSource locationSource, IMapSettings settings)
        {
            this.locationSource = locationSource;

            if (settings != null)
            {
                this.distanceValueConverter = new OneWorld.DistanceValueConverter(settings);
            }

            this.markersUpdateTimer = new System.Windows.Threading.DispatcherTimer();
            // Default delay of five seconds between the first dirty mark and the batch re-render.
            this.UpdateInterval = TimeSpan.FromSeconds(5.0);
            this.markersUpdateTimer.Tick += this.OnMarkerUpdateTimerTick;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Reads and writes the timer's interval directly.
        /// </summary>
        public TimeSpan UpdateInterval
        {
            get
            {
                return this.markersUpdateTimer.Interval;
            }
            set
            {
                this.markersUpdateTimer.Interval = value;
            }
        }

        /// <summary>
        /// While true, ticks return early and InternalUpdateTexture does not start the timer.
        /// Setting false runs the tick handler synchronously, so textures queued during suspension
        /// render at once.
        /// </summary>
        public virtual bool IsSuspended
        {
            get
            {
                return this.textureUpdateSuspended;
            }
            set
            {
                this.textureUpdateSuspended = value;

                if (!this.textureUpdateSuspended)
                {
                    this.OnMarkerUpdateTimerTick(this.markersUpdateTimer, EventArgs.Empty);
                }
            }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Cached textures are returned too, and every FrameworkElementTexture in the result is
        /// re-rendered, not only new ones.
        /// </summary>
        public IDictionary<IMarker, Texture> GetDetailsTextures(IEnumerable<IMarker> markers)
        {
            return this.InternalGetTextures(markers);
        }

        public void ClearDetailsTextures(IEnumerable<IMarker> markers)
        {
            InternalClearDetailsTextures(markers);
        }

        /// <summary>
        /// Raises the removed hook for each cached marker before emptying. Pending dirty renders
        /// are discarded.
        /// </summary>
        public virtual void Clear()
        {
            lock (this.thisLock)
            {
                this.ClearCache();
                this.markersUpdateTimer.SafeStop();
                this.detailDirtyMarkers.Clear();
            }
        }

        public void Dispose()
        {
            this.Clear();
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Hook called after a new texture is stored in the cache.
        /// </summary>
        protected virtual void OnDetailTextureAdded(IMarker marker)
        {
            return;
        }

        /// <summary>
        /// Hook called while a marker is removed. ClearDetailsTextures calls it even for markers
        /// with no cached entry.
        /// </summary>
        protected virtual void OnDetailTextureRemoved(IMarker marker)
        {
            return;
        }

        /// <summary>
        /// Default factory, also used for null markers, which yield null. An override may return
        /// any Texture, but a FrameworkElementTexture with a null Element makes InternalGetTexture
        /// throw.
        /// </summary>
        protected virtual Texture GetDetailTexture(IMarker marker)
        {
            if (marker == null)
            {
                return null;
            }

            // Removing first leaves exactly one subscription if the same marker's texture is built
            // again after being dropped.
            marker.TitleChanged -= this.OnMarkerTitleChanged;
            marker.TitleChanged += this.OnMarkerTitleChanged;

            var detailControl = new ArItemDetail()
            {
                Title = marker.Title,
                Distance = this.GetDistanceString(marker)
            };

            return this.CreateFrameworkElementTexture(detailControl);
        }

        protected FrameworkElementTexture CreateFrameworkElementTexture(FrameworkElement element, float opacity = 1.0f)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "Invalid FrameworkElement");
            }

            return new FrameworkElementTexture(element, opacity);
        }

        /// <summary>
        /// Only queues the marker for the next batch render. It throws when the marker has no
        /// cached texture.
        /// </summary>
        protected void UpdateDetailsTexture(IMarker marker)
        {
            if (marker == null)
            {
                throw new ArgumentNullException("marker", "Update details texture requires a valid marker");
            }

            this.InternalUpdateTexture(marker);
        }

        /// <summary>
        /// Returns null for a null marker or one not cached. The lookup is taken under the lock.
        /// </summary>
        protected Texture GetCachedDetailTexture(IMarker marker)
        {
            if (marker == null)
            {
                return null;
            }

            Texture texture;

            lock (this.thisLock)
            {
                this.item2DetailTexture.TryGetValue(marker, out texture);
            }

            return texture;
        }

        /// <summary>
        /// Sizes each element within the Texture limits, places all elements in a grid on one
        /// canvas, renders that once, then copies each element's rectangle into its texture's
        /// Pixels. Width and Height are set from the measured element size, truncated to int.
        /// </summary>
        private static void RenderTextures(IList<FrameworkElementTexture> textures)
        {
            if (textures == null || !textures.Any())
            {
                return;
            }

            // Shortcut for single texture element.
            if (textures.Count == 1)
            {
                FrameworkElementTexture texture = textures.FirstOrDefault();
                FrameworkElement element = texture != null ? texture.Element : null;

                if (element == null)
                {
                    return;
                }

                // Limit element max size.
                MeasureSize(texture.Element, Texture.MinWidth, Texture.MaxWidth, Texture.MinHeight, Texture.MaxHeight);

                // A single element is rendered directly at its own size, with no canvas and no
                // copy step.
                int[] pixels = RenderOffscreen(element);

                texture.Width = (int)element.Width;
                texture.Height = (int)element.Height;
                texture.Pixels = pixels;

                return;
            }

            // Compute textures max width and height.
            Size maxSize = new Size(0.0, 0.0);
            // Every grid cell takes the largest measured width and height, so smaller elements
            // leave unused space in their cell.
            foreach (var texture in textures)
            {
                // Limit element max size.
                MeasureSize(texture.Element, Texture.MinWidth, Texture.MaxWidth, Texture.MinHeight, Texture.MaxHeight);

                double width = texture.Element.Width;
                double height = texture.Element.Height;

                if (width > maxSize.Width)
                {
                    maxSize.Width = width;
                }
                if (height > maxSize.Height)
                {
                    maxSize.Height = height;
                }
            }

            // Compute texture grid size
            Canvas offscreenCanvas = new Canvas()
            {
                FlowDirection = FlowDirection.LeftToRight
            };

            int columns = 0;
            // Example: 8 textures with a 50×100 maximum give sqrt(8·50·100)=200, and 200/50=4, so
            // rows=4. Four textures with a 100×50 maximum give 141.4/100, which rounds to 1. The
            // result is never below 1.
            int rows = Math.Max(1, Convert.ToInt32((Math.Sqrt(textures.Count * maxSize.Width * maxSize.Height)) / maxSize.Width));
            // Ceiling of Count/rows. With 8 textures and rows=4 this is 2, so the canvas is
            // 4·50=200 wide and 2·100=200 high.
            int columnsPerRow = textures.Count / rows + ((textures.Count % rows) == 0 ? 0 : 1);

            offscreenCanvas.Width = maxSize.Width * rows;
            offscreenCanvas.Height = maxSize.Height * columnsPerRow;

            foreach (var texture in textures)
            {
                FrameworkElement element = texture.Element;

                offscreenCanvas.Children.Add(element);

                // rows acts as the number of cells per line. Element i goes to
                // x=(i%rows)·cellWidth, y=(i/rows)·cellHeight; with rows=4 and 50×100 cells,
                // element 5 lands at (50,100).
                double x = (columns % rows) * maxSize.Width;
                double y = (columns / rows) * maxSize.Height;

                Canvas.SetTop(element, y);
                Canvas.SetLeft(element, x);

                columns++;
            }

            // Render offscreen
            int[] fullTexture = RenderOffscreen(offscreenCanvas);

            // The canvas width serves as the row stride when slicing the combined pixel array.
            var textureSize = new Size(offscreenCanvas.Width, offscreenCanvas.Height);

            foreach (var texture in textures)
            {
                var element = texture.Element;

                texture.Width = (int)element.Width;
                texture.Height = (int)element.Height;
                // Each slice starts at the element's canvas position and has its own size, not the
                // cell size.
                texture.Pixels = SubTexture(fullTexture, (int)Canvas.GetLeft(element), (int)Canvas.GetTop(element), (int)element.Width, (int)element.Height, (int)textureSize.Width);
            }

            // Dispose composited container
            offscreenCanvas.Children.Clear();
        }

        /// <summary>
        /// Lays the element out to its content size, clamped by the given limits, and fixes Width
        /// and Height to the result so later rendering uses exact pixel sizes.
        /// </summary>
        private static void MeasureSize(FrameworkElement element, double minWidth, double maxWidth, double minHeight, double maxHeight)
        {
            if (element == null)
            {
                return;
            }

            // Clearing explicit sizes lets Measure report the content size instead of an earlier
            // fixed value.
            element.Width = double.NaN;
            element.Height = double.NaN;

            // Raises MinWidth to at least minWidth; an infinite MinWidth is replaced by minWidth.
            // The max limits are used only as the Measure constraint and are not written back.
            element.MinWidth = Math.Max((double.IsInfinity(element.MinWidth) ? minWidth : element.MinWidth), minWidth);
            double newMaxWidth = Math.Min((double.IsInfinity(element.MaxWidth) ? maxWidth : element.MaxWidth), maxWidth);

            element.MinHeight = Math.Max((double.IsInfinity(element.MinHeight) ? minHeight : element.MinHeight), minHeight);
            double newMaxHeight = Math.Min((double.IsInfinity(element.MaxHeight) ? maxHeight : element.MaxHeight), maxHeight);

            element.UpdateLayout();

            // Example: an element with infinite MaxWidth is measured against Texture.MaxWidth.
            element.Measure(new Size(newMaxWidth, newMaxHeight));

            Size measuredSize = element.DesiredSize;

            element.Arrange(new Rect(0, 0, measuredSize.Width, measuredSize.Height));

            // Freezing the measured size makes RenderOffscreen and the grid code read real numbers
            // instead of NaN.
            element.Width = measuredSize.Width;
            element.Height = measuredSize.Height;
        }

        /// <summary>
        /// Renders the element into a new WriteableBitmap of its Width×Height and returns the
        /// bitmap's row-major ARGB pixel array.
        /// </summary>
        private static int[] RenderOffscreen(FrameworkElement element)
        {
            // Render offscreen.
            element.RenderTransform = new TranslateTransform()
            {
                X = Application.Current.Host.Content.ActualWidth
            };

            // Shifts the element right by the host content width while it is laid out and
            // rendered, then removes the shift.
            element.UpdateLayout();

            element.Measure(new Size(element.Width, element.Height));

            element.Arrange(new Rect(0, 0, element.Width, element.Height));

            // Element sizes are truncated to int here, matching the truncation used for texture
            // sizes.
            WriteableBitmap bitmap = new WriteableBitmap((int)element.Width, (int)element.Height);

            bitmap.Render(element, null);
            bitmap.Invalidate();

            element.RenderTransform = null;

            return bitmap.Pixels; ;
        }

        /// <summary>
        /// Copies a width×height rectangle starting at (x,y) out of a row-major array whose rows
        /// are maxWidth pixels long. An empty source returns null.
        /// </summary>
        private static int[] SubTexture(int[] texture, int x, int y, int width, int height, int maxWidth)
        {
            if (texture.Length == 0)
            {
                return null;
            }

            int[] pixels = new int[width * height];

            int index = 0;

            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    // Example: with maxWidth 200, pixel (w=3,h=2) of a slice at (50,100) reads
                    // source index 102·200+53.
                    pixels[index++] = texture[(((y + h) * maxWidth) + (x + w))];
                }
            }

            return pixels;
        }
        #endregion Protected methods

        #region Private methods
        /// <summary>
        /// Builds the marker-to-texture result and re-renders the collected framework textures
        /// together.
        /// </summary>
        private Dictionary<IMarker, Texture> InternalGetTextures(IEnumerable<IMarker> markers)
        {
            Dictionary<IMarker, Texture> markersDictionary = new Dictionary<IMarker, Texture>();

            // A null sequence clears the whole cache, raising the removed hook for each entry, and
            // returns an empty dictionary.
            if (markers == null)
            {
                this.ClearCache();
                return markersDictionary;
            }

            // Collects framework-element textures, both cached and new, for the single combined
            // render after the loop.
            List<FrameworkElementTexture> textures = new List<FrameworkElementTexture>();

            // Takes a snapshot so the sequence is enumerated only once. A null marker is
            // skipped.
            foreach (var marker in markers.ToList())
            {
                if (marker == null)
                {
                    continue;
                }

                var texture = InternalGetTexture(marker);
                // A marker repeated in the sequence overwrites its own entry in the result.
                markersDictionary[marker] = texture;

                FrameworkElementTexture frameworkTexture = texture as FrameworkElementTexture;
                if (frameworkTexture != null)
                {
                    textures.Add(frameworkTexture);
                }
            }

            // Re-render textures.
            RenderTextures(textures);

            return markersDictionary;
        }

        /// <summary>
        /// Cache first; otherwise the texture is built by GetDetailTexture, checked, cached and
        /// announced through the added hook.
        /// </summary>
        private Texture InternalGetTexture(IMarker marker)
        {
            if (marker == null)
            {
                return null;
            }

            Texture texture = this.GetCachedDetailTexture(marker);

            if (texture != null)
            {
                return texture;
            }

            texture = this.GetDetailTexture(marker);

            FrameworkElementTexture frameworkElementTexture = texture as FrameworkElementTexture;
            // A framework texture without an element cannot be measured or rendered, so it is
            // rejected before it enters the cache.
            if (frameworkElementTexture != null && frameworkElementTexture.Element == null)
            {
                throw new InvalidOperationException("Invalid FrameworkElementTexture");
            }

            lock (this.thisLock)
            {
                this.item2DetailTexture[marker] = texture;
            }

            // Runs outside the lock, so hook code does not hold thisLock.
            this.InternalDetailTextureAdded(marker);

            return texture;
        }

        /// <summary>
        /// The sequence must not be null, and its entries must not be null, because each entry has
        /// its TitleChanged handler removed.
        /// </summary>
        private void InternalClearDetailsTextures(IEnumerable<IMarker> markers)
        {
            // Takes a snapshot so the sequence is enumerated once, before the lock is taken.
            IList<IMarker> removedMarkers = markers.ToList();

            lock (this.thisLock)
            {
                foreach (var removedMarker in removedMarkers)
                {
                    this.item2DetailTexture.Remove(removedMarker);
                    this.InternalDetailTextureRemoved(removedMarker);
                    // Removing from the dirty set keeps a pending tick from redrawing a texture
                    // that is no longer cached.
                    this.detailDirtyMarkers.Remove(removedMarker);
                }

                // With nothing left to redraw, the pending batch timer is stopped.
                if (!this.detailDirtyMarkers.Any())
                {
                    this.markersUpdateTimer.SafeStop();
                }
            }
        }

        /// <summary>
        /// Refreshes the label when a marker's title changes. If the marker has no cached texture,
        /// or that texture's element is not an ArItemDetail, it unsubscribes instead so later
        /// changes are ignored.
        /// </summary>
        private void OnMarkerTitleChanged(object sender, EventArgs args)
        {
            IMarker marker = sender as IMarker;

            if (marker == null)
            {
                return;
            }

            FrameworkElementTexture texture = this.GetCachedDetailTexture(marker) as FrameworkElementTexture;

            if (texture == null)
            {
                marker.TitleChanged -= this.OnMarkerTitleChanged;
                return;
            }

            ArItemDetail detail = texture.Element as ArItemDetail;
            if (detail == null)
            {
                marker.TitleChanged -= this.OnMarkerTitleChanged;
                return;
            }

            // The distance is recomputed too, so the redraw shows the current distance along with
            // the new title.
            detail.Title = marker.Title;
            detail.Distance = this.GetDistanceString(marker);

            this.UpdateDetailsTexture(marker);
        }

        /// <summary>
        /// Batch re-render. It moves every dirty texture out of the set under the lock and renders
        /// them afterwards.
        /// </summary>
        private void OnMarkerUpdateTimerTick(object sender, EventArgs e)
        {
            if (this.IsSuspended)
            {
                return;
            }

            IList<FrameworkElementTexture> textures;

            lock (this.thisLock)
            {
                // Stopped before the check so an empty set leaves the timer idle until the next
                // update starts it.
                this.markersUpdateTimer.SafeStop();

                if (!this.detailDirtyMarkers.Any())
                {
                    return;
                }

                textures = this.detailDirtyMarkers.Values.ToList();
                this.detailDirtyMarkers.Clear();
            }

            // Rendering runs outside the lock, so layout and bitmap work do not block other cache
            // calls.
            RenderTextures(textures);
        }

        /// <summary>
        /// Returns an empty string unless the marker location, a ready location source with a known
        /// location, and the converter are all present.
        /// </summary>
        private string GetDistanceString(IMarker marker)
        {
            if (marker == null || marker.Location == null || marker.Location.IsUnknown ||
                this.locationSource == null || this.locationSource.Status != LocationStatus.Ready ||
                this.locationSource.Location == null || this.locationSource.Location.IsUnknown ||
                this.distanceValueConverter == null)
            {
                return string.Empty;
            }

            // GeoCoordinate.GetDistanceTo gives the distance in metres.
            double distanceInMeters = marker.Location.GetDistanceTo(this.locationSource.Location);

            // Formatting uses the invariant culture. A non-string converter result becomes an
            // empty string.
            return this.distanceValueConverter.Convert(distanceInMeters, null, null, System.Globalization.CultureInfo.InvariantCulture) as string ?? string.Empty;
        }

        /// <summary>
        /// Raises the removed hook, which also drops the TitleChanged subscription, for every
        /// cached marker, then empties the cache.
        /// </summary>
        private void ClearCache()
        {
            foreach (var pair in this.item2DetailTexture)
            {
                this.InternalDetailTextureRemoved(pair.Key);
            }

            this.item2DetailTexture.Clear();
        }

        /// <summary>
        /// Queues a cached framework texture for the next tick. Other texture kinds are ignored,
        /// and an uncached marker throws.
        /// </summary>
        private void InternalUpdateTexture(IMarker marker)
        {
            Texture texture = this.GetCachedDetailTexture(marker);

            if (texture == null)
            {
                throw new InvalidOperationException("Marker texture cannot be updated while not created");
            }

            FrameworkElementTexture frameworkTexture = texture as FrameworkElementTexture;
            if (frameworkTexture == null)
            {
                return;
            }

            lock (this.thisLock)
            {
                // Adding only when absent keeps one entry per marker, however many changes arrive
                // before the tick.
                if (!this.detailDirtyMarkers.ContainsKey(marker))
                {
                    this.detailDirtyMarkers[marker] = frameworkTexture;
                }

                // The timer is not started while suspended. Clearing IsSuspended renders the queue
                // instead.
                if (this.detailDirtyMarkers.Any() && !this.IsSuspended)
                {
                    this.markersUpdateTimer.SafeStart();
                }
            }
        }

        private void InternalDetailTextureAdded(IMarker marker)
        {
            this.OnDetailTextureAdded(marker);
        }

        /// <summary>
        /// Unsubscribes before calling the hook, so a removed marker no longer triggers redraws.
        /// </summary>
        private void InternalDetailTextureRemoved(IMarker marker)
        {
            marker.TitleChanged -= this.OnMarkerTitleChanged;

            this.OnDetailTextureRemoved(marker);
        }
        #endregion Private methods
    }
}
