// Stand-in for the web engine that Mono's WebBrowser hosts, picked by MONO_BROWSER_ENGINE=webkit.
// It is no browser: it reads a page and draws its text, black on white, as the control's
// BackgroundImage, which is what Mono's Control.DrawToBitmap captures.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Control __Control;
        private int __Width;
        private int __Height;
        private string __Text;

        public bool Load(IntPtr handle, int width, int height)
        {
            __Control = Control.FromHandle(handle);
            Resize(width, height);
            return true;
        }

        public void Resize(int width, int height)
        {
            __Width = width;
            __Height = height;
            if (__Text == null || width <= 0 || height <= 0)
                return;
            Bitmap page = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                g.DrawString(__Text, SystemFonts.DefaultFont, Brushes.Black, new RectangleF(0, 0, width, height));
            }
            __Control.BackgroundImage = page;
        }

        public void Go(string url)
        {
            // Read on a thread of its own, as a browser does; the events are queued onto the
            // control's thread: LoadStarted once the response has begun, the rest once it is whole.
            new Thread(delegate()
            {
                try
                {
                    WebResponse response = WebRequest.Create(url).GetResponse();
                    __Control.BeginInvoke((MethodInvoker)delegate
                    {
                        LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, null));
                    });
                    string html = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    html = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    string text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ")).Trim();
                    __Control.BeginInvoke((MethodInvoker)delegate
                    {
                        __Text = text;
                        Resize(__Width, __Height);
                        LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
                        LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
                    });
                }
                catch (System.Exception)
                {
                    // Nothing more is raised: the control stays where it is until its caller gives up.
                }
            }) { IsBackground = true }.Start();
        }

        public INavigation Navigation { get { return this; } }
        public IDocument Document { get { return null; } }
        public IWindow Window { get { return null; } }
        public bool Initialized { get { return false; } }
        public bool Offline { get; set; }
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }

        public void Activate() { }
        public void Deactivate() { }
        public void ExecuteScript(string script) { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Render(byte[] data) { }
        /// <summary>
        /// Render, ExecuteScript and the history and reload members have empty bodies or fixed
        /// values in this stub, so only Go(url) changes what is drawn; a real browser engine
        /// renders the given HTML, runs the script and moves through its history.
        /// </summary>
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void Shutdown() { }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        /// <summary>
        /// Loading with flags does nothing in this stub, unlike a browser engine, which navigates
        /// to the URL.
        /// </summary>
        public void Go(string url, LoadFlags flags) { }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown,
            MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
    }
}
