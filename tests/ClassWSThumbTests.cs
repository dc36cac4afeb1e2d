/*
 * Checks GetWebSiteThumbnail against local pages. A missing file or a stalled HTTP server must
 * give null within the wait. A written HTML file must come back at the thumbnail size, or at the
 * 400x300 browser size when the thumbnail width is zero, with its text visible. Capture writes a
 * fresh temp page and requests it with a 10-second wait.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace GetWebSiteThumb.Tests
{
    public class ClassWSThumbTests
    {
        [Fact]
        public async Task PageThatNeverLoadsGivesNull()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            Assert.Null(ClassWSThumb.GetWebSiteThumbnail(new Uri(missing).AbsoluteUri, 400, 300, 200, 150, 2));

            // A server that sends the start of a page and then stalls leaves it loading.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Port 0 lets the system pick a free port, which LocalEndpoint reports once Start has
            // run.
            string url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
            Task<Bitmap> stalled = Task.Run(() => ClassWSThumb.GetWebSiteThumbnail(url, 400, 300, 200, 150, 2));
            // AcceptSocket blocks until the capture connects; the header promises 100 bytes but
            // only the six of "<html>" are sent, so the load never completes.
            using (Socket client = server.AcceptSocket())
            {
                client.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 100\r\n\r\n<html>"));
                // The call must return within 30 seconds, and keeping the socket open meanwhile
                // keeps the page stalled for its whole 2-second wait.
                Assert.Same(stalled, await Task.WhenAny(stalled, Task.Delay(30000)));
            }
            server.Stop();
            Assert.Null(await stalled);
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
            // At least one dark pixel shows that text was drawn, and at most half rules out a
            // mostly dark image; for 200x150 that limit is 15000 of 30000 pixels.
            Assert.InRange(dark, 1, image.Width * image.Height / 2);
        }
    }
}
