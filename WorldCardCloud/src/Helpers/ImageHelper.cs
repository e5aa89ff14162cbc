/*
 * File and stream helpers for System.Drawing images: save, load, delete, convert to and from
 * streams, and crop. Save and delete first run IsValidPath, which requires a non-empty path whose
 * directory exists and which names a file. Both then report success by whether the file exists
 * afterward.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Web;
using log4net;

namespace WorldCardCloud.Helpers
{
    public class ImageHelper
    {
        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool SaveImage(string path, Image image, ImageFormat format)
        {
            if (image == null)
            {
                return false;
            }

            if (!IsValidPath(path))
            {
                return false;
            }

            // Encoding or write errors from Save are not caught here and reach the caller.
            image.Save(path, format);

            return File.Exists(path);
        }

        public static Image LoadImage(string path)
        {
            try
            {
                // Loading from the file keeps it open while the bitmap lives, so the image is
                // re-encoded into memory and the file bitmap is disposed right away.
                Bitmap bm = new Bitmap(path);

                // The stream stays open for the lifetime of the returned image, as GDI+ requires.
                MemoryStream ms = new MemoryStream();
                {
                    bm.Save(ms, bm.RawFormat);
                    bm.Dispose();
                    Image result = new Bitmap(ms);

                    return result;
                }
            }
            catch(FileNotFoundException ex)
            {
                log.Error("Failedto LoadImage. ", ex);
                return null;
            }
        }

        public static bool DeleteImage(string path)
        {
            if (!IsValidPath(path))
            {
                return false;
            }

            try
            {
                File.Delete(path);
                // File.Delete does not throw for a missing file, so deleting an absent file in an
                // existing directory still returns true.
                return !File.Exists(path);
            }
            catch(Exception ex)
            {
                log.Error("Failed to DeleteImage(). ", ex);
                return false;
            }
        }

        private static bool IsValidPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                return false;
            }

            // A path ending in a separator has an empty file name and is rejected.
            if(String.IsNullOrEmpty(Path.GetFileName(path)))
            {
                return false;
            }

            return true;
        }

        // Image Format : BMP、JPG、GIF、PNG、TIF
        public static Image ToImage(Stream stream)
        {
            if (stream == null)
                return null;

            return new Bitmap(stream);
        }

        // Image to stream
        public static Stream ToStream(Image image, ImageFormat format)
        {
            if (image == null)
                return null;

            Stream ms = new MemoryStream();

            image.Save(ms, format);

            // Rewinds so readers start at the first byte; the caller owns and disposes the
            // returned stream.
            ms.Position = 0;

            return ms;
        }

        public static Image CropImage(Image image, int x1, int y1, int x2, int y2)
        {
            if (image == null)
                return null;

            // The corners become a rectangle: (10, 20) to (110, 70) gives a 100 x 50 area placed
            // at (10, 20).
            Rectangle area = new Rectangle(x1, y1, x2 - x1, y2 - y1);

            if (image.Width * image.Height < area.Width * area.Height)
                return null;

            Bitmap bmpImage = new Bitmap(image);
            return bmpImage.Clone(area, bmpImage.PixelFormat);
        }
    }
}
