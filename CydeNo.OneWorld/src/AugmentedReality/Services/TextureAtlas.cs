/*
 * Packs rectangular pixel blocks into one renderer texture in rows and returns normalized texture
 * coordinates for each block it places. Init creates the texture and must run before Insert, and
 * Clear deletes it and resets the packing cursor. Init calls Clear first. Insert puts each block
 * either at the cursor on the current row or at the left edge below that row's tallest block. It
 * then uploads the pixels through the renderer and moves the cursor held in xMin, yMin and yMax.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Nokia.CALTATO;

namespace CydeNo.OneWorld.AugmentedReality.Services
{
    internal class TextureAtlas
    {
        public bool IsValid { get { return renderer != null && textureId != -1; } }
        public bool IsFull { get { return xMin >= width || yMin >= height; } }
        public int TextureId { get { return textureId; } }

        public void Init(D3DSurfaceRenderer r, int w, int h)
        {
            // release existing texture if any
            Clear();

            renderer = r;
            width = w;
            height = h;
            textureId = renderer.CreateTexture(width, height);
        }

        public void Clear()
        {
            width = height = 0;
            xMin = yMin = yMax = 0;
            // IsValid looks only at renderer and textureId, so resetting the sizes above does not
            // stop the delete.
            if (IsValid)
                try { renderer.DeleteTexture(textureId); }
                catch (Exception) { /* In case of OS level resource cleanup */ }
            textureId = -1;
        }

        public List<Vector2f> Insert(int[] buffer, int w, int h)
        {
            // Returns null for an invalid atlas, a full one, a missing buffer or a non-positive
            // size, and also returns null when the block does not fit below.
            if (!IsValid || IsFull || buffer == null || w <= 0 || h <= 0)
                return null;

            List<Vector2f> texCoord = new List<Vector2f>(); // same texCoord used for both position and normal
            bool valid = false;
            int xMinNew = xMin, yMinNew = yMin, yMaxNew = yMax;
            int x = 0, y = 0;
            // Example with a 256x256 atlas: 100x40 goes to (0,0), leaving xMin 100 and yMax 40;
            // 100x60 goes to (100,0), leaving xMin 200 and yMax 60; 100x30 no longer fits the row
            // (200+99 ≥ 256), so it takes the valley branch at (0,60), leaving xMin 100, yMin 60
            // and yMax 90.
            if (yMin + h - 1 < height && w <= width)
            {
                if (xMin + w - 1 < width) // texture layout spare space at current allocation level
                {
                    valid = true;
                    x = xMin; y = yMin;
                    // When the block ends exactly on the right edge, the next row starts below
                    // this block's own height.
                    if (xMin + w - 1 == width - 1) // next allocation will start next level
                    {
                        xMinNew = 0;
                        yMinNew = yMin + h;
                        yMaxNew = yMin + h;
                    }
                    else
                    {
                        xMinNew = xMin + w;
                        yMinNew = yMin;
                        yMaxNew = Math.Max(yMax, yMin + h);
                    }
                }
                else if (yMax > yMin && yMax + h - 1 < height) // left-valley part
                {
                    valid = true;
                    x = 0; y = yMax;
                    if (w == width) // great, exact fit
                    {
                        xMinNew = 0;
                        yMinNew = yMax + h;
                        yMaxNew = yMax + h;
                    }
                    else // leave the valley partially there for future allocation
                    {
                        xMinNew = w;
                        yMinNew = yMax;
                        yMaxNew = yMax + h;
                    }
                }
            }

            // no space available
            if (!valid)
                return null;

            // The upload happens before the cursor moves, so an exception here leaves the packing
            // state untouched.
            renderer.UpdateTexture(textureId, x, y, buffer, w, h);

            xMin = xMinNew;
            yMin = yMinNew;
            yMax = yMaxNew;

            float normalizedWidth = 1.0f / width;
            float normalizedHeight = 1.0f / height;

            // The corners go (x,y), (x+w,y), (x+w,y+h), (x,y+h), each divided by the atlas size; a
            // 100x60 block at (100,0) in 256x256 spans (0.39,0) to (0.78,0.23).
            Vector2f t0;
            t0.X = (float)x * normalizedWidth;
            t0.Y = (float)y * normalizedHeight;
            texCoord.Add(t0);
            Vector2f t1;
            t1.X = (float)(x + w) * normalizedWidth;
            t1.Y = (float)y * normalizedHeight;
            texCoord.Add(t1);
            Vector2f t2;
            t2.X = (float)(x + w) * normalizedWidth;
            t2.Y = (float)(y + h) * normalizedHeight;
            texCoord.Add(t2);
            Vector2f t3;
            t3.X = (float)x * normalizedWidth;
            t3.Y = (float)(y + h) * normalizedHeight;
            texCoord.Add(t3);

            return texCoord;
        }

        /// <summary>
        /// -1 marks no texture. xMin is the next free x on the row starting at yMin, and yMax is
        /// the lowest edge reached by that row.
        /// </summary>
        private int textureId = -1;
        private int width, height;
        private int xMin, yMin, yMax;
        private D3DSurfaceRenderer renderer;
    }
}
