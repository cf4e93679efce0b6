/*
 * A Texture whose image is an int pixel array with its own Width and Height, uploaded to an
 * ISurfaceRenderer. CreateTexture records the size it created. UpdateTexture then writes into that
 * renderer texture in place while the current size fits within the recorded one. Otherwise, or
 * when the update throws, it deletes the texture and creates a new one at the current size.
 * Setting Pixels raises TextureChanged so listeners learn of the change.
 */
using Nokia.CALTATO;
using System;
namespace CydeNo.OneWorld
{
    public class PixelsTexture : Texture
    {
        private int[] pixels;
        /// <summary>
        /// The size at the last successful creation, which sets the capacity UpdateTexture can
        /// write into without recreating.
        /// </summary>
        private int initialHeight;
        private int initialWidth;

        public PixelsTexture(
            int[] texture, int width, int height, float opacity)
        {
            // Width and Height are set before Pixels because that setter raises TextureChanged.
            this.Opacity = opacity;
            this.Width = width;
            this.Height = height;
            this.Pixels = texture;
        }

        public PixelsTexture(int[] texture, int width, int height) :
            this(texture, width, height, 1.0f)
        {
        }

        public int[] Pixels
        {
            get
            {
                return this.pixels;
            }
            set
            {
                this.pixels = value;

                // notify all consumers of this texture that it has changed
                this.RaiseTextureChanged();
            }
        }

        public int Height { get; set; }
        public int Width { get; set; }

        internal override int CreateTexture(ISurfaceRenderer renderer)
        {
            this.initialWidth = this.Width;
            this.initialHeight = this.Height;

            // Missing pixels or a zero dimension yields InvalidId without calling the renderer.
            this.Id = (this.Pixels == null || this.initialWidth == 0 || this.initialHeight == 0) ? Texture.InvalidId :
                renderer.CreateTexture(this.Pixels, this.initialWidth, this.initialHeight);

            // A failed creation zeroes the recorded size.
            if (this.Id == Texture.InvalidId)
            {
                this.initialWidth = 0;
                this.initialHeight = 0;
            }

            return this.Id;
        }

        internal override int UpdateTexture(ISurfaceRenderer renderer)
        {
            if (this.Id != Texture.InvalidId)
            {
                int width = this.Width, height = this.Height;
                // Growing either side beyond the created size forces recreation, while shrinking
                // writes the smaller region at 0,0. A texture created at 243×77 that is now
                // 200×154 has grown in height, so it is recreated.
                if (width > this.initialWidth || height > this.initialHeight)
                {
                    renderer.DeleteTexture(this.Id);
                    this.Id = Texture.InvalidId;
                }
                else
                {
                    try
                    {
                        renderer.UpdateTexture(this.Id, 0, 0, this.Pixels, width, height);
                    }
                    catch (Exception)
                    {
                        // The id is cleared before the delete so the texture never keeps a deleted
                        // id, and control then falls through to CreateTexture.
                        int temp = this.Id;
                        this.Id = Texture.InvalidId;
                        if (temp != Texture.InvalidId)
                            renderer.DeleteTexture(temp);
                    }
                }
            }

            if (this.Id != Texture.InvalidId)
                return this.Id;

            // Reached when the texture never existed, was dropped above, or failed to update.
            // Returns the new id, or InvalidId.
            return CreateTexture(renderer);
        }

        internal override ushort GetHeight()
        {
            // Convert.ToUInt16 throws OverflowException for a negative size or one above 65,535.
            return Convert.ToUInt16(this.Height);
        }

        internal override ushort GetWidth()
        {
            return Convert.ToUInt16(this.Width);
        }
    }
}
