/*
 * Base for image transforms: subclasses supply Transform, TransformAsync runs it on the thread
 * pool, and static checks compare a buffer's leading bytes with stored signatures.
 */
namespace CydeNo.OneWorld.ImageService.Transforms
{
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    internal abstract class ImageTransform
    {
        private static readonly byte[] PngHeader;
        private static readonly byte[] BmpHeader;

        static ImageTransform()
        {
            PngHeader = new byte[] { 0x89, 0x50, 0x4E, 0x47 };
            BmpHeader = new byte[] { 0x42, 0x4D };
        }

        /// <summary>
        /// Transforms an image.
        /// </summary>
        /// <param name="buffer">The buffer containing the PNG raw image data.</param>
        /// <returns>The transformed image data.</returns>
        public abstract byte[] Transform(byte[] buffer);

        public virtual async Task<byte[]> TransformAsync(byte[] data)
        {
            // Overrides such as NoTransform skip the thread-pool hop.
            return await Task.Run(() => this.Transform(data));
        }

        protected internal static bool IsPng(byte[] data)
        {
            // Null gives false; a buffer shorter than the signature also gives false, since Take
            // yields fewer elements, e.g. 3 bytes against a 4-byte signature.
            return data != null && data.Take(PngHeader.Length).SequenceEqual(PngHeader);
        }

        protected internal static bool IsBmp(byte[] data)
        {
            return data != null && data.Take(BmpHeader.Length).SequenceEqual(BmpHeader);
        }
    }
}
