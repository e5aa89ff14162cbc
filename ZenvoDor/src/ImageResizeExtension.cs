using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenvoDor
{
    public static class ImageResizeExtension
    {
        /// <summary>
        /// Image Resize extension method.
        /// This method resize an image proportionally so that the height
        /// and width of the image don’t get messed up in the resize.
        /// </summary>
        /// <param name="orig">Image file to be resize</param>
        /// <param name="maxSize">The maximum size of the resulting image.</param>
        /// <returns>The resulting resized image.</returns>
        public static Image ResizeTo(this Image orig, int maxSize)
        {
            if (orig == null)
            {
                throw new ArgumentException("Invalid orig parameter. It is Null.", "orig");
            }

            var longestSide = Math.Max(orig.Size.Width, orig.Size.Height);
            if (longestSide <= maxSize)
            {
                // The caller gets the same instance back, not a copy, so disposing the result also
                // disposes the input.
                return orig;
            }

            var scale = 1.0;
            if (orig.Size.Width > orig.Size.Height)
            {
                scale = (double)maxSize / (double)orig.Size.Width;
            }
            else
            {
                scale = (double)maxSize / (double)orig.Size.Height;
            }
            // Both sides are truncated. For example, 1000x500 with maxSize 300 gives scale 0.3 and
            // a 300x150 result. A very thin image can truncate to a zero side, and then the Bitmap
            // constructor throws.
            var newSize = new Size { Width = (int)(orig.Size.Width * scale), Height = (int)(orig.Size.Height * scale) };

            var bmp = new Bitmap(newSize.Width, newSize.Height);
            using (var graph = Graphics.FromImage(bmp))
            {
                graph.InterpolationMode = InterpolationMode.Bilinear;
                graph.DrawImage(orig, 0, 0, newSize.Width, newSize.Height);
            }
            return bmp;            
        }

        /// <summary>
        /// Clone an image by redrawing it onto a new bitmap.
        /// </summary>
        /// <param name="orig">The image</param>
        /// <returns>A new image</returns>
        public static Image Clone(this Image orig)
        {
            if (orig == null)
            {
                throw new ArgumentException("Invalid orig parameter. It is Null.", "orig");
            }

            var newSize = new Size { Width = orig.Size.Width, Height = orig.Size.Height };

            var bmp = new Bitmap(newSize.Width, newSize.Height);
            using (var graph = Graphics.FromImage(bmp))
            {
                graph.InterpolationMode = InterpolationMode.Bilinear;
                graph.DrawImage(orig, 0, 0, newSize.Width, newSize.Height);
            }
            return bmp; 
        }
    }
}
