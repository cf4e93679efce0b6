using Nokia.CALTATO;
using System;
namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents an abstract texture backed by an in memory extensible pixel array
    /// </summary>
    public abstract class Texture
    {
        /// <summary>
        /// Denotes an invalid texture ID. All textures begin life with this ID
        /// </summary>
        internal const int InvalidId = -1;

        private static double iconWidth;
        private static double iconHeight;
        private static double minWidth;
        private static double maxWidth;
        private static double minHeight;
        private static double maxHeight;

        /// <summary>
        /// Starts with a no-op handler, so the event is never null and RaiseTextureChanged can
        /// invoke it without a check.
        /// </summary>
        internal event EventHandler TextureChanged = (param0, param1) => { return; };

        static Texture()
        {
            // The icon is 77×77. Widths range from 110 to 243, and heights from 77 up to 154,
            // twice the icon height.
            Texture.iconHeight = 77;
            Texture.iconWidth = 77;
            Texture.minWidth = 110;
            Texture.maxWidth = 243;
            Texture.minHeight = Texture.iconHeight;
            Texture.maxHeight = 154;
        }

        /// <summary>
        /// Constructs a new texture instance
        /// </summary>
        internal Texture()
        {
            // A texture has no renderer-side counterpart until CreateTexture assigns a valid Id.
            this.Id = Texture.InvalidId;
            this.Opacity = 1.0;
        }

        /// <summary>
        /// Gets the minimum width a texture can be resized to
        /// </summary>
        public static double MinWidth { get { return Texture.minWidth; } }

        /// <summary>
        /// Gets the maximum width a texture can be resized to
        /// </summary>
        public static double MaxWidth { get { return Texture.maxWidth; } }

        /// <summary>
        /// Gets the minimum height a texture can be resized to
        /// </summary>
        public static double MinHeight { get { return Texture.minHeight; } }

        /// <summary>
        /// Gets the maximum height a texture can be resized to
        /// </summary>
        public static double MaxHeight { get { return Texture.maxHeight; } }

        /// <summary>
        /// Gets the width an image of this texture should have
        /// </summary>
        public static double IconWidth { get { return  Texture.iconWidth; } }

        /// <summary>
        /// Gets the height an image of this texture should have
        /// </summary>
        public static double IconHeight { get { return Texture.iconHeight; } }

        /// <summary>
        /// Gets or sets the opacity of the texture. The default value is 1.0 (fully opaque)
        /// </summary>
        public double Opacity { get; set; }

        /// <summary>
        /// Reference token that references a specific texture in the surface renderer bookeeping records
        /// </summary>
        internal int Id { get; set; }

        /// <summary>
        /// Invoked by the surface renderer c++ layer to create a texture inside the renderer
        /// </summary>
        /// <param name="renderer">The surface renderer instance to create texture for</param>
        internal abstract int CreateTexture(ISurfaceRenderer renderer);

        /// <summary>
        /// Invoked by the surface renderer c++ layer to update an existing texture inside the surface renderer
        /// </summary>
        /// <param name="renderer">The surface renderer instance to update texture for</param>
        internal abstract int UpdateTexture(ISurfaceRenderer renderer);

        /// <summary>
        /// Invoked by the Surface renderer c++ layer to get the width of the texture
        /// </summary>
        internal abstract ushort GetWidth();

        /// <summary>
        /// Invoked by the Surface renderer c++ layer to get the height of the texture
        /// </summary>
        internal abstract ushort GetHeight();

        /// <summary>
        /// Invoked by the surface renderer deallocators to reclaim a texture from the renderer
        /// </summary>
        /// <param name="renderer">The surface renderer to delete the managed texture from</param>
        internal virtual void DeleteTexture(ISurfaceRenderer renderer)
        {
            // The Id is cleared before the checks, so the texture counts as deleted even when the
            // renderer is missing or invalid. A second call then does nothing.
            int id = this.Id;
            this.Id = Texture.InvalidId;

            if (id == Texture.InvalidId || renderer == null || !renderer.IsValid)
                return;

            renderer.DeleteTexture(id);
        }

        /// <summary>
        /// Allows derived classes of this type to raise a texture changed event indicating
        /// that the texture they represent has been changed resulting in other texture consumers
        /// to update it on their end
        /// </summary>
        protected void RaiseTextureChanged()
        {
            this.TextureChanged(this, EventArgs.Empty);
        }
    }
}
