namespace CydeNo.OneWorld
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides interface for class that handles LiveSight texture creation.
    /// </summary>
    public interface ILiveSightTextureProvider : IDisposable
    {
        /// <summary>
        /// Gets or sets whether this texture provider is suspended,
        /// e.g. it is not creating or returning textures.
        /// </summary>
        bool IsSuspended { get; set; }

        /// <summary>
        /// Gets the details texture for the specified markers.
        /// </summary>
        /// <param name="markers">Map objects to which the texture belongs.</param>
        /// <returns>The requested texture.</returns>
        /// <remarks>
        /// This method blocks the caller until the texture is loaded and available.
        /// The least common marker size is chosen to create the texture, and other
        /// conditions are honored as well.
        /// </remarks>
        IDictionary<IMarker, Texture> GetDetailsTextures(IEnumerable<IMarker> markers);

        /// <summary>
        /// Clears the provided textures from the cache
        /// </summary>
        /// <param name="markers"></param>
        void ClearDetailsTextures(IEnumerable<IMarker> markers);
    }
}
