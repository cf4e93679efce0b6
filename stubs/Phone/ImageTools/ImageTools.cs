// Stand-in for the ImageTools library (not served): bitmaps as images and a PNG encoder (8-bit RGBA, zlib-compressed).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ImageTools.IO;

namespace ImageTools
{
    /// <summary>An image of straight (not premultiplied) RGBA pixels.</summary>
    public class ExtendedImage
    {
        internal ExtendedImage(int width, int height, byte[] pixels) { PixelWidth = width; PixelHeight = height; Pixels = pixels; }
        internal int PixelWidth { get; }
        internal int PixelHeight { get; }
        internal byte[] Pixels { get; }
    }

    public static class ImageExtensions
    {
        /// <summary>The bitmap's pixels as an image.</summary>
        public static ExtendedImage ToImage(this WriteableBitmap bitmap)
            => new ExtendedImage(bitmap.PixelWidth, bitmap.PixelHeight, IO.Png.PngEncoder.Rgba(bitmap, bitmap.PixelWidth, bitmap.PixelHeight));

        /// <summary>The image encoded by the first registered encoder, from its start.</summary>
        public static Stream ToStream(this ExtendedImage image)
        {
            var encoder = Encoders.GetAvailableEncoders().FirstOrDefault() ?? throw new InvalidOperationException("No encoder is registered.");
            var ms = new MemoryStream();
            encoder.Encode(image, ms);
            ms.Position = 0;
            return ms;
        }

        /// <summary>Writes the image with the registered encoder for the file name's extension.</summary>
        public static void WriteToStream(this ExtendedImage image, Stream stream, string fileName)
        {
            string ext = Path.GetExtension(fileName).TrimStart('.');
            var encoder = Encoders.GetAvailableEncoders().FirstOrDefault(e => e.IsSupportedFileExtension(ext)) ?? throw new NotSupportedException("No encoder for " + fileName);
            encoder.Encode(image, stream);
        }
    }
}

namespace ImageTools.IO
{
    public interface IImageEncoder
    {
        bool IsSupportedFileExtension(string extension);
        void Encode(ExtendedImage image, Stream stream);
    }

    /// <summary>The encoders the program registered.</summary>
    public static class Encoders
    {
        static readonly List<Type> types = new List<Type>();
        public static void AddEncoder<TEncoder>() where TEncoder : IImageEncoder, new() { lock (types) if (!types.Contains(typeof(TEncoder))) types.Add(typeof(TEncoder)); }
        public static IList<IImageEncoder> GetAvailableEncoders() { lock (types) return types.Select(t => (IImageEncoder)Activator.CreateInstance(t)).ToList(); }
    }
}

namespace ImageTools.IO.Png
{
    public class PngEncoder : IImageEncoder
    {
        public bool IsSupportedFileExtension(string extension) => string.Equals(extension, "png", StringComparison.OrdinalIgnoreCase);
        public void Encode(ExtendedImage image, Stream stream) => Write(stream, image.PixelWidth, image.PixelHeight, image.Pixels);

        /// <summary>The top left width x height of the bitmap as straight RGBA bytes.</summary>
        internal static byte[] Rgba(WriteableBitmap bitmap, int width, int height)
        {
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int p = bitmap.Pixels[y * bitmap.PixelWidth + x], a = (p >> 24) & 0xFF, i = (y * width + x) * 4;
                    for (int c = 0; c < 3; c++) { int v = (p >> (16 - 8 * c)) & 0xFF; rgba[i + c] = (byte)(a == 0 ? 0 : Math.Min(255, v * 255 / a)); }
                    rgba[i + 3] = (byte)a;
                }
            return rgba;
        }

        /// <summary>Writes a PNG: signature, IHDR, one IDAT of unfiltered rows, IEND.</summary>
        internal static void Write(Stream stream, int width, int height, byte[] rgba)
        {
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            Be(header, 0, width); Be(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(stream, "IHDR", header);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++) { z.WriteByte(0); z.Write(rgba, y * width * 4, width * 4); }
            Chunk(stream, "IDAT", raw.ToArray());
            Chunk(stream, "IEND", new byte[0]);
        }

        static void Be(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            Be(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            Be(b, 8 + data.Length, (int)~crc);
            s.Write(b, 0, b.Length);
        }
    }

    /// <summary>Encodes straight from the bitmap's pixels, without an image in between.</summary>
    public class LowMemoryPngEncoder
    {
        /// <summary>Writes the top left part of the bitmap, of the given size, as PNG.</summary>
        public void Encode(WriteableBitmap bitmap, Stream stream, Size cropSize)
        {
            int w = Math.Min(bitmap.PixelWidth, (int)cropSize.Width), h = Math.Min(bitmap.PixelHeight, (int)cropSize.Height);
            PngEncoder.Write(stream, w, h, PngEncoder.Rgba(bitmap, w, h));
        }
    }
}
