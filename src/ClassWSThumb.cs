/*
 * Renders a web page off screen in a WinForms WebBrowser and returns it as a Bitmap, scaled down
 * only if both thumbnail sizes are non-zero. The static entry point builds a private worker that
 * runs the browser on a new STA thread and blocks until that thread ends. The worker pumps
 * messages until the page completes or WaitTime passes. It then captures the page in the
 * completion handler, storing the image in a field that the caller reads after Join.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using mshtml;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace GetWebSiteThumb
{
    public class ClassWSThumb
    {
        /// <summary>
        /// Holds one request's settings and its result; each GetWebSiteThumbnail call creates a
        /// fresh instance, so no state is shared between calls.
        /// </summary>
        private class WSThumb
        {
            /// <summary>
            /// COM import of the MSHTML render interface. With InterfaceIsIUnknown, the declared
            /// method order fixes the vtable slots, so these methods must not be reordered.
            /// </summary>
            [Guid("3050F669-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            public interface IHTMLElementRender
            {
                void DrawToDC(IntPtr hdc);
                void SetDocumentPrinter(
                  string bstrPrinterName,
                  ref _RemotableHandle hdc);
            }

            private string __Url { get; set; }
            private int __ThumbnailWidth { get; set; }
            private int __ThumbnailHeight { get; set; }
            private int __BrowserWidth { get; set; }
            private int __BrowserHeight { get; set; }
            private int __WaitTime { get; set; }
            /// <summary>
            /// Assigned only inside WebBrowser_DocumentCompleted; if that handler never runs before
            /// the timeout, GetWSThumb returns null.
            /// </summary>
            private Bitmap __Bitmap;

            public WSThumb(string Url, int BW, int BH, int TW, int TH, int WT)
            {
                __Url = Url;
                __BrowserWidth = BW;
                __BrowserHeight = BH;
                __ThumbnailWidth = TW;
                __ThumbnailHeight = TH;
                __WaitTime = WT;
            }

            public Bitmap GetWSThumb()
            {
                System.Threading.Thread th = new System.Threading.Thread(_GenerateWSThumb);
                // The WebBrowser control needs a single-threaded apartment, which a new thread
                // lacks by default.
                th.SetApartmentState(System.Threading.ApartmentState.STA);
                th.Start();
                // Blocks the caller until _GenerateWSThumb has finished, so __Bitmap is final when
                // it is read.
                th.Join();
                return __Bitmap;
            }

            private void _GenerateWSThumb() 
            {
                WebBrowser __WebBrowser = new WebBrowser();
                __WebBrowser.ScrollBarsEnabled = false;
                __WebBrowser.Navigate(__Url);
                __WebBrowser.ScriptErrorsSuppressed = true;
                __WebBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser_DocumentCompleted);
                DateTime StartTime = System.DateTime.Now;
                // Application.DoEvents pumps the messages that let navigation progress and raise
                // DocumentCompleted on this thread.
                while (CheckComplete(__WebBrowser, StartTime))
                {
                    Application.DoEvents();
                }
                __WebBrowser.Dispose();
            }

            /// <summary>
            /// Returns true while the page is still loading and within time. For example, with
            /// WaitTime 10, a page still loading at 10.5 seconds returns false and ends the loop. A
            /// completed page also returns false.
            /// </summary>
            private bool CheckComplete(WebBrowser __WebBrowser, DateTime StartTime)
            {
                // wait till it complete, unless WaitTime runs out first.
                if (__WebBrowser.ReadyState != WebBrowserReadyState.Complete)
                {
                    //check for time out
                    if ((System.DateTime.Now - StartTime).TotalSeconds > __WaitTime)
                    {
                        return false;
                    }
                }


                if (__WebBrowser.ReadyState != WebBrowserReadyState.Complete)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Each time this handler fires, it replaces __Bitmap with a fresh capture sized to the
            /// requested browser client area.
            /// </summary>
            private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
            {
                WebBrowser __WebBrowser = (WebBrowser)sender;
                __WebBrowser.ClientSize = new Size(__BrowserWidth, __BrowserHeight);
                __Bitmap = new Bitmap(__WebBrowser.Bounds.Width, __WebBrowser.Bounds.Height);
                __WebBrowser.BringToFront();

                __WebBrowser.DrawToBitmap(__Bitmap, __WebBrowser.Bounds);
                // If either thumbnail dimension is zero, the full-size capture is kept unscaled.
                if (__ThumbnailHeight != 0 && __ThumbnailWidth != 0)
                {
                    Bitmap __Full = __Bitmap;
                    __Bitmap = (Bitmap)__Bitmap.GetThumbnailImage(__ThumbnailWidth, __ThumbnailHeight,
                        null, System.IntPtr.Zero);
                    __Full.Dispose();
                }

                System.IO.MemoryStream __Stream = new System.IO.MemoryStream();
                // The page is encoded as JPEG only to measure its size; the stream is never
                // returned.
                __Bitmap.Save(__Stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                //check to see if bitmap is empty
                if (__Stream.ToArray().Length <= GetMinGraphSize())
                {
                    // Fallback: the body element draws itself straight into the bitmap's device
                    // context through IHTMLElementRender.
                    IHTMLDocument2 Doc = (IHTMLDocument2)__WebBrowser.Document.DomDocument;
                    IHTMLElement body = Doc.body;
                    IHTMLElementRender render = (IHTMLElementRender)body;
                    Rectangle rectdest = new Rectangle(0, 0, __WebBrowser.Bounds.Width, __WebBrowser.Bounds.Height);
                    // The fallback starts again from a full-size bitmap, discarding any thumbnail
                    // made above, then scales again at the end.
                    __Bitmap.Dispose();
                    __Bitmap = new Bitmap(__WebBrowser.Bounds.Width, __WebBrowser.Bounds.Height);
                    __WebBrowser.DrawToBitmap(__Bitmap, rectdest);
                    Graphics g = Graphics.FromImage(__Bitmap);
                    IntPtr hdc = g.GetHdc();
                    // Draws the body over the DrawToBitmap output while the HDC is held;
                    // ReleaseHdc must run before the Graphics is used or disposed.
                    render.DrawToDC(hdc);
                    g.ReleaseHdc(hdc);
                    g.Dispose();
                    if (__ThumbnailHeight != 0 && __ThumbnailWidth != 0)
                    {
                        Bitmap __Full = __Bitmap;
                        __Bitmap = (Bitmap)__Bitmap.GetThumbnailImage(__ThumbnailWidth, __ThumbnailHeight,
                            null, System.IntPtr.Zero);
                        __Full.Dispose();
                    }
                }
                __Stream.Dispose();
                
            }

            /// <summary>
            /// Returns the JPEG byte length of a blank bitmap with the same dimensions as __Bitmap,
            /// used as the threshold for a capture that drew nothing.
            /// </summary>
            private int GetMinGraphSize()
            {
                Bitmap EmptyBitmap = new Bitmap(__Bitmap.Width, __Bitmap.Height);
                MemoryStream __MemStream = new MemoryStream();
                EmptyBitmap.Save(__MemStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                EmptyBitmap.Dispose();
                __MemStream.Dispose();
                return __MemStream.ToArray().Length;
            }
        }

        /// <summary>
        /// WaitTime is in seconds and bounds the wait for the page to complete; runs synchronously
        /// on a new STA thread.
        /// </summary>
        public static Bitmap GetWebSiteThumbnail(string Url, int BrowserWidth, int BrowserHeight, int ThumbnailWidth, int ThumbnailHeight, int WaitTime)
        {
            WSThumb ObjWSThumb = new WSThumb(Url, BrowserWidth, BrowserHeight, ThumbnailWidth, ThumbnailHeight, WaitTime);
            return ObjWSThumb.GetWSThumb();
        }
    }
}
