/*
 * Checks that ResizeTo scales both sides by one factor, returns images that are already small
 * enough unchanged, and rejects null.
 */
using System.Drawing;
using ZenvoDor;
using Xunit;

namespace Tests.Libraries
{
    public class ImageResizeTests
    {
        [Fact]
        public void ResizeKeepsProportionsAndSmallImagesAlone()
        {
            using (var big = new Bitmap(1000, 500))
            using (var small = new Bitmap(100, 80))
            {
                var resized = big.ResizeTo(300);
                // Resizing 1000x500 to 300 uses the factor 0.3, so the height becomes 500 * 0.3 =
                // 150.
                Assert.Equal(new Size(300, 150), resized.Size);
                // An image already within 300 comes back as the same object, not a copy.
                Assert.Same(small, small.ResizeTo(300));
                Assert.Equal(small.Size, ImageResizeExtension.Clone(small).Size);
                Assert.Throws<System.ArgumentException>(() => ((Image)null).ResizeTo(10));
            }
        }
    }
}
