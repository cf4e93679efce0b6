/*
 * Holds the shared state of one augmented reality view tied to a map control: settings built from
 * the map's enabler settings, a dictionary pairing markers with map user objects, a texture
 * provider, and the visible and item-details sizes. Reading TextureProvider returns the assigned
 * provider if there is one, and otherwise a default provider that is built lazily on first read.
 * Clear resets the items and the default provider, if it was ever built, and then raises Cleared.
 * Dispose releases both providers and sets Map to null. The size and provider setters ignore equal
 * values, so their notifications fire only on real changes.
 */
namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using CydeNo.OneWorld.Entities;
    using Nokia.CALTATO;

    internal sealed class ArContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once in the constructor from the map's enabler settings and never replaced.
        /// </summary>
        private readonly LiveSightSettings settings;

        private readonly MapObjectDictionary<IMarker, IMapUserObject> items;

        private ILiveSightTextureProvider textureProvider;

        /// <summary>
        /// The factory runs only on the first read of TextureProvider while no provider is
        /// assigned. It reads Map at that moment and passes nulls if Dispose has already cleared
        /// Map.
        /// </summary>
        private Lazy<LiveSightTextureProvider> defaultTextureProvider;

        private Size visibleSize = Size.Empty;

        private Size detailsSize = Size.Empty;

        internal ArContext(MapControl mapControl)
        {
            if (mapControl == null)
            {
                throw new ArgumentNullException("mapControl");
            }

            this.Map = mapControl;
            this.settings = new LiveSightSettings(this.Map.EnablerSettings);
            // The lambda captures this rather than the argument, so it sees whatever Map holds
            // when the Lazy is first evaluated.
            this.defaultTextureProvider =
                new Lazy<LiveSightTextureProvider>(
                    () => new LiveSightTextureProvider(this.Map != null ? this.Map.LocationSource : null, this.Map != null ? this.Map.Settings : null));
            this.items = new MapObjectDictionary<IMarker, IMapUserObject>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Cleared;

        /// <summary>
        /// Starts with an empty delegate so the VisibleSize setter can raise it without a null
        /// check. Unlike the other two events, it carries no property name.
        /// </summary>
        public event EventHandler VisibleSizeChanged = delegate
        {
        };

        public ActivationAnimation ActivationAnimation { get; set; }

        public LiveSightSettings Settings
        {
            get { return this.settings; }
        }

        public MapObjectDictionary<IMarker, IMapUserObject> Items
        {
            get { return this.items; }
        }

        public ILiveSightTextureProvider TextureProvider
        {
            get
            {
                // An assigned provider takes priority. Otherwise this read forces the default
                // provider to be built.
                return this.textureProvider ?? this.defaultTextureProvider.Value;
            }

            set
            {
                // For an interface type this is a reference comparison. Assigning null after a
                // provider was set raises the change, and the getter then falls back to the
                // default.
                if (this.textureProvider == value)
                {
                    return;
                }

                this.textureProvider = value;
                this.RaisePropertyChanged("TextureProvider");
            }
        }

        public Size VisibleSize
        {
            get { return this.visibleSize; }

            set
            {
                if (value == this.visibleSize)
                {
                    return;
                }

                this.visibleSize = value;
                // Raises VisibleSizeChanged instead of PropertyChanged, so listeners bound through
                // INotifyPropertyChanged do not see size changes.
                this.VisibleSizeChanged(this, EventArgs.Empty);
            }
        }

        public Size ItemDetailsSize
        {
            get { return this.detailsSize; }

            set
            {
                if (this.detailsSize == value)
                {
                    return;
                }

                this.detailsSize = value;
                this.RaisePropertyChanged("ItemDetailsSize");
            }
        }

        internal MapControl Map { get; private set; }

        public void Clear()
        {
            // IsValueCreated is checked so the default provider is not built only to be cleared.
            if (this.defaultTextureProvider.IsValueCreated)
            {
                this.defaultTextureProvider.Value.Clear();
            }

            this.items.Clear();
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            var handler = this.Cleared;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void Dispose()
        {
            // Dispose the TextureProvider, since the user has no means to dispose it.
            if (this.textureProvider != null)
            {
                this.textureProvider.Dispose();
                this.textureProvider = null;
            }

            // The default provider is disposed only if it was built. It stays inside the Lazy, so
            // a later read of TextureProvider with no assigned provider returns the same instance.
            if (this.defaultTextureProvider.IsValueCreated)
            {
                this.defaultTextureProvider.Value.Dispose();
            }

            this.items.Clear();
            // From here on Map is null, which the default provider's factory checks for.
            this.Map = null;
        }

        private void RaisePropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
