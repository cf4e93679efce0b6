// Stand-in for the vendor map engine: image helpers (PNG decoding to 32-bit BMP, scaling, channels) and surface renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Nokia.CALTATO
{
    public struct ImageSize { public uint Width; public uint Height; }

    /// <summary>A "bitmap" here is a 32-bit BGRA BMP file, bottom-up, 54-byte header.</summary>
    public static class ImageUtils
    {
        public static byte[] PngToBitmap(byte[] png)
        {
            uint w, h;
            var rgba = DecodePng(png, out w, out h);
            var bgra = new int[w * h];
            for (int i = 0; i < bgra.Length; i++)
                bgra[i] = (rgba[i * 4 + 3] << 24) | (rgba[i * 4] << 16) | (rgba[i * 4 + 1] << 8) | rgba[i * 4 + 2];
            return BufferToBitmap(bgra, w, h);
        }

        /// <summary>ARGB pixels, top row first, to a bitmap.</summary>
        public static byte[] BufferToBitmap(int[] pixels, uint width, uint height)
        {
            var bmp = new byte[54 + width * height * 4];
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(54).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes((int)width).CopyTo(bmp, 18);
            BitConverter.GetBytes((int)height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)32).CopyTo(bmp, 28);
            for (uint y = 0; y < height; y++)
                for (uint x = 0; x < width; x++)
                    BitConverter.GetBytes(pixels[y * width + x]).CopyTo(bmp, 54 + ((height - 1 - y) * width + x) * 4);
            return bmp;
        }

        /// <summary>The ARGB pixels of a bitmap, top row first.</summary>
        public static int[] BitmapToBuffer(byte[] bitmap)
        {
            var size = GetBitmapSize(bitmap);
            var pixels = new int[size.Width * size.Height];
            for (uint y = 0; y < size.Height; y++)
                for (uint x = 0; x < size.Width; x++)
                    pixels[y * size.Width + x] = BitConverter.ToInt32(bitmap, (int)(54 + ((size.Height - 1 - y) * size.Width + x) * 4));
            return pixels;
        }

        public static ImageSize GetBitmapSize(byte[] bitmap)
        {
            if (bitmap == null || bitmap.Length < 54 || bitmap[0] != 'B' || bitmap[1] != 'M') throw new ArgumentException("not a bitmap");
            return new ImageSize { Width = (uint)BitConverter.ToInt32(bitmap, 18), Height = (uint)Math.Abs(BitConverter.ToInt32(bitmap, 22)) };
        }

        /// <summary>Nearest-neighbour scaling.</summary>
        public static byte[] ScaleBitmap(byte[] bitmap, uint width, uint height)
        {
            var size = GetBitmapSize(bitmap);
            var src = BitmapToBuffer(bitmap);
            var dst = new int[width * height];
            for (uint y = 0; y < height; y++)
                for (uint x = 0; x < width; x++)
                    dst[y * width + x] = src[(y * size.Height / height) * size.Width + x * size.Width / width];
            return BufferToBitmap(dst, width, height);
        }

        /// <summary>Sets one channel (0 blue, 1 green, 2 red, 3 alpha) of every pixel.</summary>
        public static void SetBitmapChannel(byte[] bitmap, int channel, byte value)
        {
            for (int i = 54 + channel; i < bitmap.Length; i += 4) bitmap[i] = value;
        }

        /// <summary>Decodes a non-interlaced 8-bit PNG (gray, RGB, palette, gray+alpha, RGBA) to RGBA bytes.</summary>
        private static byte[] DecodePng(byte[] png, out uint width, out uint height)
        {
            if (png == null || png.Length < 8 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') throw new ArgumentException("not a PNG");
            int pos = 8, colorType = 0, depth = 8;
            width = height = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            while (pos + 8 <= png.Length)
            {
                int len = (png[pos] << 24) | (png[pos + 1] << 16) | (png[pos + 2] << 8) | png[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(png, pos + 4, 4);
                int data = pos + 8;
                if (type == "IHDR")
                {
                    width = (uint)((png[data] << 24) | (png[data + 1] << 16) | (png[data + 2] << 8) | png[data + 3]);
                    height = (uint)((png[data + 4] << 24) | (png[data + 5] << 16) | (png[data + 6] << 8) | png[data + 7]);
                    depth = png[data + 8];
                    colorType = png[data + 9];
                }
                else if (type == "PLTE") palette = png.Skip(data).Take(len).ToArray();
                else if (type == "tRNS") alpha = png.Skip(data).Take(len).ToArray();
                else if (type == "IDAT") idat.Write(png, data, len);
                else if (type == "IEND") break;
                pos = data + len + 4;
            }
            if (depth != 8) throw new ArgumentException("unsupported PNG depth");
            int channels = colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 1;
            int stride = (int)width * channels;
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var bytes = raw.ToArray();
            var prev = new byte[stride];
            var cur = new byte[stride];
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int f = bytes[y * (stride + 1)];
                Array.Copy(bytes, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < width; x++)
                {
                    int o = (int)(y * width + x) * 4, s = x * channels;
                    switch (colorType)
                    {
                        case 0: rgba[o] = rgba[o + 1] = rgba[o + 2] = cur[s]; rgba[o + 3] = 255; break;
                        case 2: rgba[o] = cur[s]; rgba[o + 1] = cur[s + 1]; rgba[o + 2] = cur[s + 2]; rgba[o + 3] = 255; break;
                        case 3: int k = cur[s]; rgba[o] = palette[k * 3]; rgba[o + 1] = palette[k * 3 + 1]; rgba[o + 2] = palette[k * 3 + 2]; rgba[o + 3] = alpha != null && k < alpha.Length ? alpha[k] : (byte)255; break;
                        case 4: rgba[o] = rgba[o + 1] = rgba[o + 2] = cur[s]; rgba[o + 3] = cur[s + 1]; break;
                        default: rgba[o] = cur[s]; rgba[o + 1] = cur[s + 1]; rgba[o + 2] = cur[s + 2]; rgba[o + 3] = cur[s + 3]; break;
                    }
                }
                var t = prev; prev = cur; cur = t;
            }
            return rgba;
        }
    }

    public interface ISurfaceRenderer
    {
        bool IsValid { get; }
        int CreateTexture(int[] pixels, int width, int height);
        int CreateTextureFromBitmap(byte[] bitmap);
        void UpdateTexture(int texture, int x, int y, int[] pixels, int width, int height);
        void DeleteTexture(int texture);
    }

    /// <summary>Keeps textures as pixel arrays; nothing is drawn.</summary>
    public class SWSurfaceRenderer : ISurfaceRenderer
    {
        private readonly Dictionary<int, int[]> textures = new Dictionary<int, int[]>();
        private readonly Dictionary<int, int> widths = new Dictionary<int, int>();
        private int lastId;

        public bool IsValid { get { return true; } }

        public int CreateTexture(int width, int height) { return CreateTexture(new int[width * height], width, height); }

        public int CreateTexture(int[] pixels, int width, int height)
        {
            int id = ++lastId;
            textures[id] = (int[])pixels.Clone();
            widths[id] = width;
            return id;
        }

        public int CreateTextureFromBitmap(byte[] bitmap)
        {
            var size = ImageUtils.GetBitmapSize(bitmap);
            return CreateTexture(ImageUtils.BitmapToBuffer(bitmap), (int)size.Width, (int)size.Height);
        }

        /// <summary>Copies a block of pixels into the texture at (x, y).</summary>
        public void UpdateTexture(int texture, int x, int y, int[] pixels, int width, int height)
        {
            int[] t;
            if (!textures.TryGetValue(texture, out t)) return;
            int tw = widths[texture];
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                {
                    int at = (y + row) * tw + x + col;
                    if (at >= 0 && at < t.Length && x + col < tw) t[at] = pixels[row * width + col];
                }
        }

        public void DeleteTexture(int texture) { textures.Remove(texture); widths.Remove(texture); }
    }

    public class D3DSurfaceRenderer : SWSurfaceRenderer { }
}
