/*
 * Decodes image bytes into a Bitmap. It returns null for null or empty input, and logs the error
 * and returns null when decoding fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using log4net;

namespace WorldCardCloud.Helpers
{
    public class ImageConvertHelper
    {
        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static System.Drawing.Image ByteArrayToImage(byte[] byteArr)
        {
            if (byteArr == null || byteArr.Length == 0)
            {
                return null;
            }

            byte[] pictureBytes = null;
            System.Drawing.Image image = null;
            System.Drawing.Bitmap srcBitmap = null;

            pictureBytes = (byte[])byteArr.Clone();
            try
            {
                using (MemoryStream memoryStream = new MemoryStream(pictureBytes))
                {
                    memoryStream.Position = 0;
                    image = System.Drawing.Image.FromStream(memoryStream);
                    // The decoded image depends on its source stream, which the using block
                    // closes; copying it into a new Bitmap gives a result that is independent of
                    // that stream.
                    srcBitmap = new System.Drawing.Bitmap(image);
                }

                return srcBitmap;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get image from byte array. ", ex);
                return null;
            }
        }
    }
}
