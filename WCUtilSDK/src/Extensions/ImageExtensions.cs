using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WCUtilSDK.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The image saved in the given format into a memory stream rewound to its start; null for
        /// a null image. The caller disposes the stream.
        /// </summary>
        public static Stream ToStream(this Image image, ImageFormat format)
        {
            if (image == null)
                return null;

            Stream ms = new MemoryStream();
            image.Save(ms, format);
            ms.Position = 0;
            return ms;
        }
    }
}
