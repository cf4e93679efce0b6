/*
 * Pairs one marker with up to three renderer textures, a near icon, a far icon and an info panel,
 * and keeps them in step with the marker's image events and with a surface renderer's lifetime.
 * Texture objects are replaced whenever the marker or its images change. Their copies on the
 * renderer are made only by CreateTextures, refreshed for the kinds flagged dirty by
 * UpdateTextures, and removed by DeleteTextures, with texturesState recording whether renderer
 * copies exist. Each texture change sets a dirty flag and raises TexturesChanged so the owner
 * knows to call UpdateTextures. The far icon comes from the marker's own far image, or mirrors the
 * near icon's data when the near icon's desired height differs from Texture.IconHeight.
 */
namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Nokia.CALTATO;

    /// <summary>
    /// Identifies a marker with an unique id. Does not hold any dependencies of the actual source (Ex: MapUserObject), it is the reference that counts.
    /// </summary>
    internal class LayoutItem : IEquatable<LayoutItem>
    {
        /// <summary>
        /// Flags, so that several kinds can be combined in dirtyTextures and in the value
        /// UpdateTextures returns: Icon 1, IconFar 2, Info 4. For example, Icon|Info is 5.
        /// </summary>
        [Flags]
        public enum TextureKind
        {
            None = 0x0,
            Icon = 0x1,
            IconFar = Icon << 1,
            Info = IconFar << 1
        }

        public enum MapState
        {
            Normal,
            Faded
        }

        /// <summary>
        /// An item with this id counts as unassigned. Equals treats it as equal to nothing but the
        /// same reference.
        /// </summary>
        public const uint InvalidId = 0;

        /// <summary>
        /// Valid means CreateTextures made renderer copies and DeleteTextures has not removed them
        /// since. The texture setters delete an old renderer copy only in this state.
        /// </summary>
        private enum InternalTexturesState
        {
            Invalid,
            Valid
        }

        private IMarker marker;
        private LiveSightTiltedUpImageTexture iconTexture;
        private ImageTexture farIconTexture;
        private Texture infoTexture;
        private InternalTexturesState texturesState;
        /// <summary>
        /// Kinds whose texture object changed since its renderer copy was last made or refreshed.
        /// </summary>
        private TextureKind dirtyTextures;

        public LayoutItem()
        {
            this.Id = LayoutItem.InvalidId;
        }

        /// <summary>
        /// Starts with an empty delegate so the setters and handlers can raise it without a null
        /// check.
        /// </summary>
        public event EventHandler TexturesChanged = delegate
        {
        };

        public uint Id { get; set; }

        public ISurfaceRenderer Renderer { get; set; }

        public IMarker Marker
        {
            get
            {
                return this.marker;
            }

            set
            {
                // Assigning the same marker again neither resubscribes nor rebuilds the textures.
                if (object.ReferenceEquals(this.marker, value))
                {
                    return;
                }

                if (this.marker != null)
                {
                    // The old marker is detached first, so its image events stop driving this
                    // item's textures.
                    this.marker.TiltedUpMarkerImageChanged -= OnMarkerTiltedUpImageDataChanged;
                    this.marker.TiltedUpFarMarkerImageChanged -= OnMarkerTiltedUpFarImageDataChanged;
                    // Drops the old icon and deletes its renderer copy if one exists. The far icon
                    // is not cleared here. It is replaced or synced below, or left as is when the
                    // new marker is null.
                    this.IconTexture = null;
                }

                this.marker = value;

                if (this.marker == null)
                {
                    return;
                }

                this.marker.TiltedUpMarkerImageChanged += OnMarkerTiltedUpImageDataChanged;
                this.marker.TiltedUpFarMarkerImageChanged += OnMarkerTiltedUpFarImageDataChanged;
                // The near icon must be built before the far icon, because syncing the far icon
                // reads the near icon's desired size.
                this.UpdateIconTexture();
                this.UpdateFarIconTexture();
            }
        }

        public IMapUserObject MapUserObject { get; set; }

        public MapState ItemMapState { get; set; }

        /// <summary>
        /// Returns -1 when there is no icon object. Otherwise it returns whatever id the texture
        /// reports, which for an ImageTexture stays -1 until a renderer copy is made from bitmap
        /// data.
        /// </summary>
        public int IconTextureId
        {
            get
            {
                if (this.iconTexture != null)
                {
                    return this.iconTexture.Id;
                }

                return -1;
            }
        }

        /// <summary>
        /// Defaults to full opacity when there is no icon, so callers can always multiply by it.
        /// </summary>
        public float IconTextureOpacity
        {
            get
            {
                if (this.iconTexture != null)
                {
                    return (float)this.iconTexture.Opacity;
                }

                return 1f;
            }
        }

        public int FarIconTextureId
        {
            get
            {
                if (this.farIconTexture != null)
                {
                    return this.farIconTexture.Id;
                }

                return -1;
            }
        }

        public int InfoTextureId
        {
            get
            {
                if (this.InfoTexture != null)
                {
                    return this.InfoTexture.Id;
                }

                return -1;
            }
        }

        public float InfoTextureOpacity
        {
            get
            {
                if (this.InfoTexture != null)
                {
                    return (float)this.InfoTexture.Opacity;
                }

                return 1f;
            }
        }

        public bool HasFarIcon
        {
            get
            {
                // True only when the marker exists, has LiveSightImages and those images declare a
                // far icon. A null marker or missing images count as no far icon.
                return this.marker != null && (this.marker.LiveSightImages != null && this.marker.LiveSightImages.HasFarIcon);
            }
        }

        public Texture IconTexture
        {
            get
            {
                return this.iconTexture;
            }

            // The setter is private because the icon is always derived from the marker in
            // UpdateIconTexture.
            private set
            {
                if (object.ReferenceEquals(this.iconTexture, value))
                {
                    return;
                }

                if (this.iconTexture != null)
                {
                    this.iconTexture.TextureChanged -= OnIconTextureChanged;
                    // Before CreateTextures, or after DeleteTextures, there is no renderer copy to
                    // delete, so the deletion is skipped outside the Valid state.
                    if (this.texturesState == InternalTexturesState.Valid)
                    {
                        this.iconTexture.DeleteTexture(this.Renderer);
                    }
                }

                // The as-cast stores null for any other Texture type, and the dirty flag and event
                // below still fire.
                this.iconTexture = value as LiveSightTiltedUpImageTexture;
                if (this.iconTexture != null)
                {
                    this.iconTexture.TextureChanged += OnIconTextureChanged;
                }

                // The dirty flag is set even when the new value is null, so the next
                // UpdateTextures reports the Icon kind as changed.
                this.dirtyTextures |= TextureKind.Icon;
                this.TexturesChanged(this, EventArgs.Empty);
            }
        }

        public Texture FarIconTexture
        {
            get
            {
                return this.farIconTexture;
            }

            private set
            {
                if (object.ReferenceEquals(this.farIconTexture, value))
                {
                    return;
                }

                if (this.farIconTexture != null)
                {
                    this.farIconTexture.TextureChanged -= OnFarIconTextureChanged;
                    if (this.texturesState == InternalTexturesState.Valid)
                    {
                        this.farIconTexture.DeleteTexture(this.Renderer);
                    }
                }

                // The as-cast likewise stores null for a texture that is not an ImageTexture.
                this.farIconTexture = value as ImageTexture;
                if (this.farIconTexture != null)
                {
                    this.farIconTexture.TextureChanged += OnFarIconTextureChanged;
                }

                this.dirtyTextures |= TextureKind.IconFar;
                this.TexturesChanged(this, EventArgs.Empty);
            }
        }

        public Texture InfoTexture
        {
            get
            {
                return this.infoTexture;
            }

            // Unlike the icon setters, this one is public: the owner supplies the info panel, and
            // the marker does not.
            set
            {
                if (object.ReferenceEquals(this.infoTexture, value))
                {
                    return;
                }

                if (this.infoTexture != null)
                {
                    this.infoTexture.TextureChanged -= OnInfoTextureChanged;
                    if (this.texturesState == InternalTexturesState.Valid)
                    {
                        this.infoTexture.DeleteTexture(this.Renderer);
                    }
                }

                this.infoTexture = value;
                if (this.infoTexture != null)
                {
                    this.infoTexture.TextureChanged += OnInfoTextureChanged;
                }

                // The info height drives the near icon's desired size, and through it whether the
                // far icon mirrors the near one. The icon is therefore resized before the flag and
                // event.
                this.UpdateTiltedUpDesiredSize();
                this.dirtyTextures |= TextureKind.Info;
                this.TexturesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does nothing if renderer copies already exist or the renderer is missing or invalid. The
        /// state becomes Valid even when all three textures are null. The Icon and IconFar dirty
        /// bits are always cleared, but the Info bit only when an info texture exists. For example,
        /// with dirty Icon|Info (5) and no info texture, dirty ends as Info (4) and UpdateTextures
        /// later reports it.
        /// </summary>
        public void CreateTextures()
        {
            if (this.texturesState == InternalTexturesState.Valid)
            {
                return;
            }

            ISurfaceRenderer renderer = this.Renderer;
            if (renderer == null || !renderer.IsValid)
            {
                return;
            }

            // The state is set before the textures are created, so any setter that runs from here
            // on will delete the renderer copy it replaces.
            this.texturesState = InternalTexturesState.Valid;
            var icon = this.IconTexture;
            if (icon != null)
            {
                icon.CreateTexture(renderer);
            }
            this.dirtyTextures &= ~TextureKind.Icon;

            var farIcon = this.FarIconTexture;
            if (farIcon != null)
            {
                farIcon.CreateTexture(renderer);
            }
            this.dirtyTextures &= ~TextureKind.IconFar;

            var info = this.InfoTexture;
            if (info == null)
            {
                return;
            }

            info.CreateTexture(renderer);
            this.dirtyTextures &= ~TextureKind.Info;
        }

        /// <summary>
        /// Returns the kinds whose dirty bits it consumed, even where the texture object was null
        /// and nothing was sent to the renderer. For example, with dirty IconFar|Info (6) and no
        /// far icon, it refreshes only the info texture, returns 6 and leaves dirty at 0.
        /// </summary>
        public TextureKind UpdateTextures()
        {
            var updatedKind = TextureKind.None;

            // With no renderer copies, dirty bits are dropped because CreateTextures will build
            // fresh copies from the current data.
            if (this.texturesState == InternalTexturesState.Invalid)
            {
                this.dirtyTextures = TextureKind.None;
                return updatedKind;
            }

            ISurfaceRenderer renderer = this.Renderer;
            // With no usable renderer, the bits are kept for a later call.
            if (renderer == null || !renderer.IsValid)
            {
                return updatedKind;
            }

            if ((this.dirtyTextures & TextureKind.Icon) == TextureKind.Icon)
            {
                this.dirtyTextures &= ~TextureKind.Icon;
                updatedKind |= TextureKind.Icon;
                var icon = this.IconTexture;
                if (icon != null)
                {
                    icon.UpdateTexture(renderer);
                }
            }

            if ((this.dirtyTextures & TextureKind.IconFar) == TextureKind.IconFar)
            {
                this.dirtyTextures &= ~TextureKind.IconFar;
                updatedKind |= TextureKind.IconFar;
                var farIcon = this.FarIconTexture;
                if (farIcon != null)
                {
                    farIcon.UpdateTexture(renderer);
                }
            }

            // The check is inverted so the Info block can stand without nesting. An Info bit that
            // is not set returns what has been gathered so far.
            if ((this.dirtyTextures & TextureKind.Info) != TextureKind.Info)
            {
                return updatedKind;
            }

            this.dirtyTextures &= ~TextureKind.Info;
            updatedKind |= TextureKind.Info;
            var info = this.InfoTexture;
            if (info != null)
            {
                info.UpdateTexture(renderer);
            }

            return updatedKind;
        }

        /// <summary>
        /// Does nothing unless copies exist. Afterwards nothing is on the renderer, so the pending
        /// dirty bits are meaningless and are reset. The texture objects are kept, so
        /// CreateTextures can rebuild the copies later.
        /// </summary>
        public void DeleteTextures()
        {
            if (this.texturesState == InternalTexturesState.Invalid)
            {
                return;
            }

            this.texturesState = InternalTexturesState.Invalid;
            var renderer = this.Renderer;
            var icon = this.IconTexture;
            if (icon != null)
            {
                icon.DeleteTexture(renderer);
            }

            var farIcon = this.FarIconTexture;
            if (farIcon != null)
            {
                farIcon.DeleteTexture(renderer);
            }

            var info = this.InfoTexture;
            if (info != null)
            {
                info.DeleteTexture(renderer);
            }

            this.dirtyTextures = TextureKind.None;
        }

        /// <summary>
        /// Returns the item to its unassigned state for reuse. Renderer copies are deleted first,
        /// while Renderer is still set. The setters below then see the Invalid state and do not
        /// delete again.
        /// </summary>
        public void Clear()
        {
            this.DeleteTextures();
            this.Renderer = null;
            this.Id = LayoutItem.InvalidId;
            this.ItemMapState = MapState.Normal;
            // Detaches the marker's events and drops the icon texture.
            this.Marker = null;
            this.MapUserObject = null;
            this.IconTexture = null;
            this.FarIconTexture = null;
            this.InfoTexture = null;
            // The setters above set dirty bits, so the flags are reset last.
            this.dirtyTextures = TextureKind.None;
        }

        /// <summary>
        /// Two distinct items are equal only if they share an id other than InvalidId. For example,
        /// two cleared items (both with id 0) are not equal.
        /// </summary>
        public bool Equals(LayoutItem other)
        {
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return other != null && this.Id == other.Id && this.Id != LayoutItem.InvalidId;
        }

        /// <summary>
        /// Uses the tilted-up image whenever LiveSightImages is present, and returns null if any
        /// link of that chain is missing. It falls back to MarkerImage only when LiveSightImages
        /// itself is null.
        /// </summary>
        private static byte[] GetArIconData(IMarker marker)
        {
            if (marker == null)
            {
                return null;
            }

            if (marker.LiveSightImages != null)
            {
                return marker.LiveSightImages.TiltedUpImage == null
                            || marker.LiveSightImages.TiltedUpImage.ImageData == null
                            || marker.LiveSightImages.TiltedUpImage.ImageData.Data == null
                        ? null : marker.LiveSightImages.TiltedUpImage.ImageData.Data;
            }

            return marker.MarkerImage != null && marker.MarkerImage.ImageData != null
                        ? marker.MarkerImage.ImageData.Data
                        : null;
        }

        /// <summary>
        /// A far image comes only from LiveSightImages.TiltedUpFarImage. There is no fallback to
        /// MarkerImage.
        /// </summary>
        private static byte[] GetArFarIconData(IMarker marker)
        {
            if (marker == null)
            {
                return null;
            }
            
            if (marker.LiveSightImages == null)
            {
                return null;
            }

            var image = marker.LiveSightImages.TiltedUpFarImage;
            if (image == null || image.ImageData == null)
            {
                return null;
            }

            return image.ImageData.Data;
        }

        /// <summary>
        /// Always builds a new icon object, and the setter deletes the old renderer copy if one
        /// exists. With an info texture, the desired size is IconWidth by the info height. Without
        /// one it is Size.Empty. The background colour is null when the marker has no
        /// LiveSightImages.
        /// </summary>
        private void UpdateIconTexture()
        {
            byte[] data = GetArIconData(this.marker);

            var desiredSize = Size.Empty;
            if (this.InfoTexture != null)
            {
                // Uses the field rather than the property, although the property above returns the
                // same field.
                desiredSize = new Size(Texture.IconWidth, this.infoTexture.GetHeight());
            }

            var color = (this.Marker == null || this.Marker.LiveSightImages == null)
                        ? (Color?)null
                        : this.Marker.LiveSightImages.TiltedUpBackgroundColor;

            // Without image data, an icon is still made from size and colour alone, so the item
            // always has a near icon while it has a marker.
            this.IconTexture = data == null
                                   ? new LiveSightTiltedUpImageTexture(desiredSize, color)
                                   : new LiveSightTiltedUpImageTexture(data, desiredSize, color);
        }

        /// <summary>
        /// If the marker has no far image of its own, the far icon is derived from the near icon
        /// instead.
        /// </summary>
        private void UpdateFarIconTexture()
        {
            if (!this.HasFarIcon)
            {
                this.SyncFarIconWithNearIconTexture();
                return;
            }
            
            byte[] data = GetArFarIconData(this.marker);
            // Without data, an empty ImageTexture is created, whose renderer id stays -1.
            this.FarIconTexture = data == null ? new ImageTexture() : new ImageTexture(data);
        }

        /// <summary>
        /// Mirrors the near icon's data into the far icon when the near icon's desired height is
        /// not Texture.IconHeight, reusing an existing far texture when there is one. Size.Empty
        /// has a height of negative infinity, so an icon without an info panel also gets a mirrored
        /// far icon. Otherwise the far icon is removed.
        /// </summary>
        private void SyncFarIconWithNearIconTexture()
        {
            if (this.HasFarIcon)
            {
                return;
            }

            if (this.iconTexture != null)
            {
                // Height is a double, so this is an exact comparison. Only a desired height equal
                // to IconHeight suppresses the mirror.
                if(!this.iconTexture.DesiredSize.Height.Equals(Texture.IconHeight))
                {
                    var data = GetArIconData(marker);
                    if (this.farIconTexture == null)
                    {
                        this.FarIconTexture = data == null ? new ImageTexture() : new ImageTexture(data);
                    }
                    else
                    {
                        // Setting Data on an ImageTexture raises its TextureChanged, which marks
                        // IconFar dirty through OnFarIconTextureChanged.
                        this.farIconTexture.Data = data;
                    }

                    return;

                }
            }

            this.FarIconTexture = null;
        }

        /// <summary>
        /// Keeps the near icon's desired height equal to the info texture's height, or Size.Empty
        /// without one, and then re-evaluates the far icon mirror, since it depends on that height.
        /// </summary>
        private void UpdateTiltedUpDesiredSize()
        {
            if (this.iconTexture == null)
            {
                return;
            }

            this.iconTexture.DesiredSize = this.infoTexture == null
                                               ? Size.Empty
                                               : new Size(Texture.IconWidth, this.infoTexture.GetHeight());
            this.SyncFarIconWithNearIconTexture();
        }

        /// <summary>
        /// If the item no longer has a marker, it detaches the sender from both handlers and
        /// ignores the event.
        /// </summary>
        private void OnMarkerTiltedUpImageDataChanged(object sender, EventArgs args)
        {
            if (this.marker == null)
            {
                var m = sender as IMarker;
                if (m != null)
                {
                    m.TiltedUpMarkerImageChanged -= this.OnMarkerTiltedUpImageDataChanged;
                    m.TiltedUpFarMarkerImageChanged -= OnMarkerTiltedUpFarImageDataChanged;
                }

                return;
            }

            var data = GetArIconData(this.marker);
            // Null data keeps the previous image. Setting Data raises the icon's TextureChanged,
            // so the dirty flag and the TexturesChanged event come through OnIconTextureChanged,
            // and then the mirror is re-synced.
            if (data != null)
            {
                this.iconTexture.Data = data;
                this.SyncFarIconWithNearIconTexture();
            }
        }

        private void OnMarkerTiltedUpFarImageDataChanged(object sender, EventArgs args)
        {
            if (this.marker == null)
            {
                var m = sender as IMarker;
                if (m != null)
                {
                    m.TiltedUpMarkerImageChanged -= this.OnMarkerTiltedUpImageDataChanged;
                    m.TiltedUpFarMarkerImageChanged -= OnMarkerTiltedUpFarImageDataChanged;
                }

                return;
            }

            // With no far texture yet, the full path in UpdateFarIconTexture chooses between the
            // marker's own far image and a mirror of the near icon.
            if (this.farIconTexture == null)
            {
                this.UpdateFarIconTexture();
                return;
            }

            // The marker no longer declares a far icon, so the existing far texture is removed.
            if (!this.HasFarIcon)
            {
                this.FarIconTexture = null;
                return;
            }

            var data = GetArFarIconData(this.marker);
            // Null data keeps the previous far image.
            if (data != null)
            {
                this.farIconTexture.Data = data;
            }
        }

        private void OnIconTextureChanged(object sender, EventArgs eventArgs)
        {
            // A near icon change can change the mirrored far icon, so the mirror is synced before
            // the near icon is flagged.
            this.SyncFarIconWithNearIconTexture();
            this.dirtyTextures |= TextureKind.Icon;
            this.TexturesChanged(this, EventArgs.Empty);
        }

        private void OnFarIconTextureChanged(object sender, EventArgs eventArgs)
        {
            this.dirtyTextures |= TextureKind.IconFar;
            this.TexturesChanged(this, EventArgs.Empty);
        }

        private void OnInfoTextureChanged(object sender, EventArgs eventArgs)
        {
            // A change in the info texture can change its height, so the near icon's desired size
            // is updated first.
            this.UpdateTiltedUpDesiredSize();
            this.dirtyTextures |= TextureKind.Info;
            this.TexturesChanged(this, EventArgs.Empty);
        }
    }
}
