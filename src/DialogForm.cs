/*
 * Hosts a web page from the UI definition in a fixed dialog, sized for the screen DPI and centred
 * over a visible owner window or the primary screen. The form stays hidden until the first page
 * finishes loading, then shows and takes on the owner. Its title follows the page title.
 * Navigations are watched for the Live and Google OAuth result pages; the code found there goes
 * into the Sas cache under "LiveCode" or "GoogleCode", and the dialog closes with Success or
 * Failure.
 */
using Stardock.ApplicationServices;
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;

namespace DorlaBex
{
    internal partial class DialogForm : SASForm
    {
        /// <summary>
        /// Win32 index that, passed to SetWindowLongPtr, replaces a window's owner.
        /// </summary>
        private const int GWLP_HWNDPARENT = -8;

        /// <summary>
        /// Zero means no owner. Most checks also treat a hidden owner as none, but OnClosed checks
        /// only for zero.
        /// </summary>
        private IntPtr mOwnerWnd;

        public DialogForm(DorlaBexContext context, UiDefinition uiDefinition, IntPtr ownerWnd)
            : base(context, uiDefinition)
        {
            mOwnerWnd = ownerWnd;

            this.InitializeComponent();

            if ((mOwnerWnd != IntPtr.Zero) && Win32Interop.IsWindowVisible(mOwnerWnd))
            {
                // Dialogs over our own UI don't get a taskbar entry.
                this.ShowInTaskbar = false;
            }
            else
            {
                // With no visible owner the dialog gets a taskbar entry, so it needs an icon. It
                // tries product.ico, then company.ico, and keeps the default icon if neither
                // stream is valid.
                SASFileStream iconStream = new SASFileStream("product.ico");

                if (!iconStream.Valid)
                {
                    iconStream.Dispose();
                    iconStream = new SASFileStream("company.ico");
                }

                if (iconStream.Valid)
                {
                    this.Icon = new Icon(iconStream);
                }

                iconStream.Dispose();
            }

            float scaleX = 1.0f;
            float scaleY = 1.0f;

            using (Graphics graphics = CreateGraphics())
            {
                // Scales design units given at 96 DPI. At 144 DPI the factor is 1.5.
                scaleX = graphics.DpiX / 96.0f;
                scaleY = graphics.DpiY / 96.0f;
            }

            // The cast truncates, so a width of 300 at 1.25 scale gives 375.
            int clientWidth = (int)(mUiDefinition.Width * scaleX);
            int clientHeight = (int)(mUiDefinition.Height * scaleY);

            // ClientSize must be set before SetFormLocation, which places the form from this size.
            this.ClientSize = new Size(clientWidth, clientHeight);

            this.SetFormLocation();

            // Exposes the helper object to script running in the page.
            wb.ObjectForScripting = SASScriptObject.CreateSasHelper(mContext, this);
            wb.Navigate(mUiDefinition.Url);
            wb.DocumentTitleChanged += OnDocumentTitleChanged;
            wb.DocumentCompleted += OnDocumentCompleted;
            wb.Navigated += OnDocumentNavigated;
            // Navigated comes before the new page's title has loaded, so the sign-in check also
            // runs once the whole page has loaded; the Google approval page is read only then.
            wb.DocumentCompleted += (sender, e) => OnDocumentNavigated(sender, new WebBrowserNavigatedEventArgs(e.Url));
        }

        protected virtual void SetFormLocation()
        {
            Point center;

            // The centre is the middle of the owner's screen rectangle. For left 100 and right 900
            // the width is 800, so x = 400 + 100 = 500.
            if ((mOwnerWnd != IntPtr.Zero) && Win32Interop.IsWindowVisible(mOwnerWnd))
            {
                Win32Interop.RECT rect;
                Win32Interop.GetWindowRect(new HandleRef(this, mOwnerWnd), out rect);

                int height = rect.Bottom - rect.Top;
                int width = rect.Right - rect.Left;

                int x = (width / 2) + rect.Left;
                int y = (height / 2) + rect.Top;

                center = new Point(x, y);
            }
            else
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;

                int x = (area.Width / 2) + area.Left;
                int y = (area.Height / 2) + area.Top;

                center = new Point(x, y);
            }

            // The result of GetCleanDialogPoint for the client size and centre becomes the form's
            // top-left position.
            this.Location = SASForm.GetCleanDialogPoint(this.ClientSize.Width, this.ClientSize.Height, center);
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Acts only once the control reports the whole page complete, not on an earlier
            // partial completion.
            if (wb.ReadyState == WebBrowserReadyState.Complete)
            {
                // A hidden owner counts as no owner, as in the constructor.
                if ((mOwnerWnd != IntPtr.Zero) && Win32Interop.IsWindowVisible(mOwnerWnd))
                {
                    this.Show();

                    // Make the owner window the owner of this window.
                    Win32Interop.SetWindowLongPtr(new HandleRef(this, this.Handle), GWLP_HWNDPARENT, mOwnerWnd);
                }
                else
                {
                    if (mUiDefinition.AlwaysOnTop)
                    {
                        this.TopMost = true;
                    }

                    this.Show();
                }

                // Runs the effects hook only after Show, so it always applies to a visible window.
                this.OnApplyWindowEffects();

                // We only want/need to do this the 1st time.
                wb.DocumentCompleted -= OnDocumentCompleted;
            }
        }

        private void OnDocumentTitleChanged(object sender, EventArgs e)
        {
            this.Text = wb.DocumentTitle;
        }

        public void ApplyWindowEffect()
        {
            this.OnApplyWindowEffects();
        }

        /// <summary>
        /// Empty hook that subclasses can override; ApplyWindowEffect lets outside code trigger it.
        /// </summary>
        protected virtual void OnApplyWindowEffects()
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            if (mOwnerWnd != IntPtr.Zero)
            {
                // Returns focus to the owner, even if the owner is hidden.
                Win32Interop.SetForegroundWindow(mOwnerWnd);
            }

            base.OnClosed(e);
        }

        private void OnDocumentNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // The Live redirect is handled as soon as it is navigated. Its query holds either
            // error or code; "?code=abc" caches "abc" and closes with Success. If neither key is
            // there, the null from Get is stored and the result is still Success.
            if (e.Url.AbsoluteUri.StartsWith(@"https://login.live.com/oauth20_desktop.srf", StringComparison.InvariantCultureIgnoreCase))
            {
                NameValueCollection parms = HttpUtility.ParseQueryString(e.Url.Query);

                string errorMsg = parms.Get("error");

                if (String.IsNullOrEmpty(errorMsg))
                {
                    string code = parms.Get("code");

                    Sas.SetCacheValue("LiveCode", code);

                    this.Close(Result.Success);
                }
                else
                {
                    Sas.SetCacheValue("LiveCode", String.Empty);
                    this.Close(Result.Failure);
                }
            }
            else if ((wb.ReadyState == WebBrowserReadyState.Complete) && e.Url.AbsoluteUri.StartsWith(@"https://accounts.google.com/o/oauth2/approval", StringComparison.InvariantCultureIgnoreCase))
            {
                // Google's approval page reports the result in its title as "Success Code="
                // followed by the code; any other title counts as failure. The title is read only
                // once the whole page has loaded.
                if (wb.DocumentTitle.StartsWith("Success Code=", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A title of "Success Code=xyz" splits into "Success Code" and "xyz", and
                    // parts[1] is cached.
                    string[] parts = wb.DocumentTitle.Split(new char[] { '=' });

                    Sas.SetCacheValue("GoogleCode", parts[1]);

                    this.Close(Result.Success);
                }
                else
                {
                    Sas.SetCacheValue("GoogleCode", String.Empty);
                    this.Close(Result.Failure);
                }
            }
        }
    }
}
