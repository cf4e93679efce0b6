using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Drive.Common.Utils;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Png;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// PNG encoding helpers for WriteableBitmap built on ImageTools.
    /// </summary>
    public static class BitmapHelper
    {
        static BitmapHelper()
        {
            // ImageTools picks encoders from a registry, so PNG must be registered before any
            // ToStream or WriteToStream call.
            Encoders.AddEncoder<PngEncoder>();
        }

        public static byte[] GetPngPixels(this WriteableBitmap bitmap)
        {
            // ImageTools has an extension for this case.
            Stream stream = bitmap.ToImage().ToStream();
            var ms = new MemoryStream();
            //Now do a copy of the buffer, instead of returning an internal array buffer.
            stream.CopyTo(ms);
            // ToArray copies only the written data, exactly ms.Length bytes.
            return ms.ToArray();
        }

        public static void WritePngToStream(this WriteableBitmap bitmap, Stream fileStream, string fileName)
        {
            bitmap.ToImage().WriteToStream(fileStream, fileName);
        }

		// This method takes directly the bitmap internal buffer, encodes it in an hand made PNG encoder function and then writes it into a file stream.
		// It may be used, later than now, to crop and save the bitmap. You just need to provide the part of the bitmap that you want to save.
        public static void WritePngToStream(this WriteableBitmap bitmap, Stream fileStream, Size cropSize)
        {
            var encoder = new LowMemoryPngEncoder();
            encoder.Encode(bitmap, fileStream, cropSize);
        }

        /// <summary>
        /// FNV-1a over the bytes followed by an extra avalanche mix; wraparound is intended, hence
        /// unchecked. An empty array returns the mixed offset basis.
        /// </summary>
        public static int ComputeHash(params byte[] data)
        {
            unchecked
            {
                const int p = 16777619;
                int hash = (int)2166136261;

                for (int i = 0; i < data.Length; i++)
                    hash = (hash ^ data[i]) * p;

                hash += hash << 13;
                hash ^= hash >> 7;
                hash += hash << 3;
                hash ^= hash >> 17;
                hash += hash << 5;
                return hash;
            }
        }

    }
}
