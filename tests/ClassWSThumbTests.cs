using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace GetWebSiteThumb.Tests
{
    public class ClassWSThumbTests
    {
        [Fact]
        public void PageThatNeverLoadsGivesNull()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            Assert.Null(ClassWSThumb.GetWebSiteThumbnail(new Uri(missing).AbsoluteUri, 400, 300, 200, 150, 2));
        }

        [Fact]
        public void ThumbnailIsScaledAndShowsThePage()
        {
            Bitmap thumb = Capture(200, 150);
            Assert.Equal(new Size(200, 150), thumb.Size);
            AssertShowsText(thumb);
        }

        [Fact]
        public void ZeroThumbnailWidthKeepsTheBrowserSize()
        {
            Bitmap full = Capture(0, 150);
            Assert.Equal(new Size(400, 300), full.Size);
            AssertShowsText(full);
        }

        private static Bitmap Capture(int ThumbnailWidth, int ThumbnailHeight)
        {
            string page = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            File.WriteAllText(page, "<html><body><h1>A page to capture</h1><p>Its text is drawn in black.</p></body></html>");
            return ClassWSThumb.GetWebSiteThumbnail(new Uri(page).AbsoluteUri, 400, 300, ThumbnailWidth, ThumbnailHeight, 10);
        }

        // The text is dark on a white page: some opaque pixels are dark, most are not.
        private static void AssertShowsText(Bitmap image)
        {
            int dark = 0;
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                {
                    Color c = image.GetPixel(x, y);
                    if (c.A == 255 && c.GetBrightness() < 0.5)
                        dark++;
                }
            Assert.InRange(dark, 1, image.Width * image.Height / 2);
        }
    }
}
