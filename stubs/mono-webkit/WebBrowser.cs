// Stand-in for a browser engine (a renderer) under Mono's WebBrowser control. It draws nothing and
// runs no script: Go(url) writes the url to standard output and raises LoadStarted, LoadCommited
// and LoadFinished for it on the UI thread, unless the control has been shut down by then. An
// exception in their handlers goes to Application.ThreadException, as from a message loop.
using System;
using System.Threading;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
#pragma warning disable 67
    public class WebBrowser : IWebBrowser, INavigation
    {
        bool mShutdown;

        public bool Load(IntPtr handle, int width, int height)
        {
            return true;
        }

        public void Shutdown()
        {
            mShutdown = true;
        }

        public void Go(string url)
        {
            SynchronizationContext.Current.Post(state =>
            {
                try
                {
                    if (mShutdown) return;
                    Console.WriteLine("Loading " + url);
                    LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, null));
                    if (mShutdown) return;
                    LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
                    if (mShutdown) return;
                    LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
                }
                catch (System.Exception e)
                {
                    Application.OnThreadException(e);
                }
            }, null);
        }

        public void Go(string url, LoadFlags flags) { Go(url); }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        /// <summary>
        /// History is not kept: Back and Forward always return false and HistoryCount is 0, whereas
        /// a real engine records the pages it has loaded.
        /// </summary>
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }
        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public int HistoryCount => 0;

        public void Activate() { }
        public void Deactivate() { }
        public void ExecuteScript(string script) { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void Resize(int width, int height) { }

        /// <summary>
        /// No DOM is exposed: Document and Window are always null, while a real engine gives the
        /// loaded page's document and window.
        /// </summary>
        public IDocument Document => null;
        public bool Initialized => true;
        public INavigation Navigation => this;
        public bool Offline { get; set; }
        public IWindow Window => null;

        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event LoadStartedEventHandler LoadStarted;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
    }
}
