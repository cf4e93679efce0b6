using System;
using System.Collections.Generic;
using Nokia.CALTATO;
using System.Windows;

namespace CydeNo.OneWorld.AugmentedReality.Services
{
    /// <summary>
    /// GridTextureAtlas
    /// Implements grid types of texture atlases.
    /// Each texture atlas has Maximum Slot per Size, Columns and Rows, Width & Height and will create GL texture with width * columns, height * rows.
    /// Atlas Support Icon & Info texture for each slot, their size is Width - Height.
    /// ID are used to mark the Icon&Info pair, attached to different kind of Natural Feature, e.g., Map Poi, Augmented Poi, NewRoad, it's not an efficient way but it works.
    /// After call Create(),the atlas will match to texture size in SW Renderer.
    /// Then call AddOrUpdateItem(), the Width & Height is ImageSource size not the SlotSize.
    /// Slot manager with a simple First Avaiable Slot Management Algorithm.
    /// </summary>
    class GridTextureAtlas
    {
        /// <summary>
        /// An item's icon and info share one slot: the icon sits at the slot's left edge and the
        /// info sits to its right, offset by the icon's maximum width.
        /// </summary>
        public enum TextureType
        {
            Icon,
            Info
        }

        private SWSurfaceRenderer renderer = null;
        /// <summary>
        /// Guards every field below. All public members take it, and the private helpers assume the
        /// caller already holds it.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Free slot indices in hand-out order. Freed slots are appended at the end.
        /// </summary>
        private readonly List<int> freeSlots = new List<int>();
        /// <summary>
        /// Item id to slot index. An id stays in here until RemoveItem, whether it has an icon, an
        /// info or both.
        /// </summary>
        private readonly Dictionary<uint, int> allocatedSlots = new Dictionary<uint, int>();
        private readonly Dictionary<uint, List<Vector2f>> iconTextures = new Dictionary<uint, List<Vector2f>>();
        private readonly Dictionary<uint, List<Vector2f>> infoTextures = new Dictionary<uint, List<Vector2f>>();

        private int width = 0;
        private int height = 0;
        private int slots = 0;
        private int columns = 0;
        private int rows = 0;
        private int textureId = -1;
        private Size maxIconSize = Size.Empty;

        public GridTextureAtlas()
        {

        }

        ~GridTextureAtlas()
        {

        }

        /// <summary>
        /// Return if atlas is valid, that means a SWSurfaceRenderer attached and GL texture created.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (renderer != null && textureId != -1);
            }
        }

        /// <summary>
        /// Return if atlas is full.
        /// </summary>
        public bool IsFull
        {
            get
            {
                // This is also true before Create and after Detach, because there are no slots
                // then.
                return freeSlots.Count == 0;
            }
        }

        /// <summary>
        /// Gets the texture id.
        /// </summary>
        /// <value>
        /// The texture id.
        /// </value>
        public int TextureId
        {
            get { return textureId; }
        }

        /// <summary>
        /// Attaches the specified render.
        /// </summary>
        /// <param name="render">The render.</param>
        public void Attach(SWSurfaceRenderer render)
        {
            // Attaching always drops the previous texture and every item, even when the same
            // renderer is passed again.
            Detach();
            lock (lockObject)
            {
                renderer = render;
            };
        }

        /// <summary>
        /// Detaches this instance and delete texture .
        /// </summary>
        public void Detach()
        {
            lock (lockObject)
            {
                // Clear does not reset textureId, so IsValid below still reflects the texture that
                // is about to be deleted.
                Clear();
                if (IsValid && renderer.IsValid)
                {
                    try
                    {
                        renderer.DeleteTexture(textureId);
                    }
                    catch (Exception)
                    {
                        // Renderer might become invalid at this point and calling
                        // DeleteTexture might raise an exception. Continue!
                    }
                }
                renderer = null;
                textureId = -1;
            }
        }

        /// <summary>
        /// Creates height texture(s) to update the slots with the content.
        /// </summary>
        /// <param name="iconMaxSize">Size of the icon max.</param>
        /// <param name="infoMaxSize">Size of the info max.</param>
        /// <param name="maxSlots">The max slots.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="OutOfMemoryException"></exception>
        public void Create(Size iconMaxSize, Size infoMaxSize, int maxSlots)
        {
            lock (lockObject)
            {
                // Icon and info sit side by side, so slot width is the sum of the two widths and
                // slot height is the larger of the two heights.
                int w = Convert.ToInt32(iconMaxSize.Width + infoMaxSize.Width);
                int h = Convert.ToInt32(Math.Max(iconMaxSize.Height, infoMaxSize.Height));

                if (w <= 0 || h <= 0 || maxSlots <= 0) throw new ArgumentException();

                // Invalidate after renderer changed.
                if (renderer == null || !renderer.IsValid) throw new InvalidOperationException();

                // Delete invalid textures
                if (textureId >= 0)
                {
                    try
                    {
                        renderer.DeleteTexture(textureId);
                    }
                    catch (Exception)
                    {
                        // Renderer might become invalid at this point and calling
                        // DeleteTexture might raise an exception. Continue!
                    }
                    textureId = -1;
                }

                Clear();

                // This aims for a roughly square texture. Example: 10 slots of 96x64 gives
                // sqrt(61440) = 247.9, and 247.9 / 96 = 2.58, which rounds to 3 columns.
                columns = Math.Max(1, Convert.ToInt32(Math.Sqrt(maxSlots * w * h) / w));
                // Rounds up. With 10 slots and 3 columns this gives 4 rows, so 12 slots exist and
                // all 12 become free below.
                rows = maxSlots / columns + (maxSlots % columns != 0 ? 1 : 0);
                slots = rows * columns;
                width = w;
                height = h;
                maxIconSize = iconMaxSize;

                textureId = renderer.CreateTexture(width * columns, height * rows);
                // A negative id means no texture was created. Slot geometry is reset, but the
                // renderer stays attached.
                if (textureId < 0)
                {
                    // Free resources
                    Clear();
                    throw new OutOfMemoryException();
                }

                // Add slots to list of free ones.
                for (int i = 0; i < slots; i++)
                {
                    freeSlots.Add(i);
                }
            }
        }

        /// <summary>
        /// Adds the or update icon_info pair texture.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="type">The item texture type.</param>
        /// <param name="texture">Content of the texture.</param>
        /// <param name="itemWidth">Width of the item.</param>
        /// <param name="itemHeight">Height of the item.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public void AddOrUpdateItem(uint itemId, TextureType type, int[] texture, int itemWidth, int itemHeight)
        {
            lock (lockObject)
            {
                int availableSlot = 0;

                // The size is checked against the slot space left from the item's offset.
                if (!IsValid || width - (type == TextureType.Info ? Convert.ToInt32(maxIconSize.Width) : 0) < itemWidth || height < itemHeight) throw new ArgumentException();
                // An id that already has a slot may be updated even when the atlas is full.
                if (IsFull && !allocatedSlots.ContainsKey(itemId)) throw new IndexOutOfRangeException();

                // If item already exists, use already assigned slot
                if (allocatedSlots.ContainsKey(itemId))
                {
                    availableSlot = allocatedSlots[itemId];
                }
                else
                {
                    // First available slot management algorithm
                    availableSlot = freeSlots[0];
                    // Takes the first entry in the list, not the lowest index. Slots freed by
                    // RemoveItem are reused only after the older free slots.
                    freeSlots.Remove(availableSlot);
                }

                var texturePoints = UpdateSlotTexture(type, texture, itemWidth, itemHeight, availableSlot);
                UpdateMappings(itemId, type, availableSlot, texturePoints);
            }
        }

        /// <summary>
        /// Get texture of item by type.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public List<Vector2f> ItemTexture(uint itemId, TextureType type)
        {
            lock (lockObject)
            {
                if (allocatedSlots.ContainsKey(itemId))
                {
                    switch (type)
                    {
                        case TextureType.Icon:
                            if (iconTextures.ContainsKey(itemId))
                            {
                                return iconTextures[itemId];
                            }
                            break;
                        case TextureType.Info:
                            if (infoTextures.ContainsKey(itemId))
                            {
                                return infoTextures[itemId];
                            }
                            break;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Removes the item, release the slot.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        public void RemoveItem(uint itemId)
        {
            lock (lockObject)
            {
                if (allocatedSlots.ContainsKey(itemId))
                {
                    // The slot's pixels are left as they are. The next item uploaded there
                    // overwrites only its own rectangle.
                    freeSlots.Add(allocatedSlots[itemId]);
                    allocatedSlots.Remove(itemId);

                    if (iconTextures.ContainsKey(itemId))
                    {
                        iconTextures.Remove(itemId);
                    }

                    if (infoTextures.ContainsKey(itemId))
                    {
                        infoTextures.Remove(itemId);
                    }
                }
            }
        }

        private void Clear()
        {
            width = 0;
            height = 0;
            slots = 0;
            columns = 0;
            rows = 0;
            freeSlots.Clear();
            allocatedSlots.Clear();
            iconTextures.Clear();
            infoTextures.Clear();
            maxIconSize = Size.Empty;
        }

        /// <summary>
        /// Adds the texture.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="texture">The texture.</param>
        /// <param name="itemWidth">Width of the item.</param>
        /// <param name="itemHeight">Height of the item.</param>
        /// <param name="slot">The slot.</param>
        private List<Vector2f> UpdateSlotTexture(TextureType type, int[] texture, int itemWidth, int itemHeight, int slot)
        {
            // Align from left-top corner
            int x = slot % columns * width + (type == TextureType.Info ? Convert.ToInt32(maxIconSize.Width) : 0);
            // Example with 3 columns, 96x64 slots and icon width 32: the info of slot 4 starts at
            // x = 1 * 96 + 32 = 128 and y = 1 * 64 = 64.
            int y = slot / columns * height;

            renderer.UpdateTexture(textureId, x, y, texture, itemWidth, itemHeight);

            // Use texture coordinates instead of x/y values
            var texturePoints = new List<Vector2f>();
            // Coordinates are normalised to the whole texture, from 0 to 1. With a 288x256
            // texture, a 64x64 info at (128, 64) spans U 0.444 to 0.667 and V 0.25 to 0.5.
            float factorU = 1.0f / (width * columns);
            float factorV = 1.0f / (height * rows);
            // The corners are in order top-left, top-right, bottom-right, bottom-left.
            texturePoints.Add(new Vector2f { X = x * factorU, Y = y * factorV });
            texturePoints.Add(new Vector2f { X = (x + itemWidth) * factorU, Y = y * factorV });
            texturePoints.Add(new Vector2f { X = (x + itemWidth) * factorU, Y = (y + itemHeight) * factorV });
            texturePoints.Add(new Vector2f { X = x * factorU, Y = (y + itemHeight) * factorV });

            return texturePoints;
        }

        /// <summary>
        /// Update init mapping for safe access.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="texturePoints">The texture points.</param>
        private void UpdateMappings(uint itemId, TextureType type, int slot, List<Vector2f> texturePoints)
        {
            // The slot is recorded only on the first upload for an id. Later uploads reuse it, as
            // chosen in AddOrUpdateItem.
            if (!allocatedSlots.ContainsKey(itemId))
            {
                allocatedSlots[itemId] = slot;
            };

            switch (type)
            {
                case TextureType.Icon:
                    if (iconTextures.ContainsKey(itemId))
                    {
                        iconTextures.Remove(itemId);
                    }

                    // A new list replaces the old one. A list returned earlier by ItemTexture
                    // keeps the old coordinates.
                    iconTextures[itemId] = texturePoints;
                    break;

                case TextureType.Info:
                    if (infoTextures.ContainsKey(itemId))
                    {
                        infoTextures.Remove(itemId);
                    }

                    infoTextures[itemId] = texturePoints;
                    break;
            }
        }
    }
}
