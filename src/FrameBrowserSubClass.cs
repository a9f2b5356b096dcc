/*
 * Subclasses a window inside a borderless FrameForm so that a left click in its title-bar band
 * drags the form instead of reaching that window. The band's height and right-hand cutoff are
 * fixed at construction from the form's TitleBarHeight, width and DPI.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DorlaBex
{
    class FrameBrowserSubClass : NativeWindow
    {
        FrameForm mForm;
        int mTitleBarHeight;
        int mCloseThreshold;

        const int WM_NCLBUTTONDOWN = 0xA1;
        const int WM_LBUTTONDOWN = 0x0201;
        const int HTCAPTION = 0x02;

        public FrameBrowserSubClass(FrameForm form)
        {
            mForm = form;

            float hScale = 1;
            float vScale = 1;
            using (Graphics g = form.CreateGraphics())
            {
                hScale = g.DpiX / 96.0f;
                vScale = g.DpiY / 96.0f;
            }

            int titleBarHeight = form.TitleBarHeight;
            mTitleBarHeight = (int)(titleBarHeight * vScale);
            mCloseThreshold = mForm.Width - (int)(titleBarHeight * hScale);
        }

        protected override void WndProc(ref Message m)
        {

            switch (m.Msg)
            {
                case WM_LBUTTONDOWN:
                    {

                        int xPos = m.LParam.ToInt32() & 0xffff;
                        int yPos = (int)((m.LParam.ToInt32() & 0xffff0000) >> 16);

                        // Example at 120 DPI with TitleBarHeight 30 and a 600 px form: a click
                        // with y below 37 and x below 600 - 37 = 563 starts a drag and is
                        // swallowed, while clicks further right reach the window unchanged.
                        if (yPos < mTitleBarHeight)
                        {
                            if (xPos < mCloseThreshold)
                            {

                                Win32Interop.ReleaseCapture();
                                Win32Interop.SendMessage(mForm.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
                                return;

                            }
                        }
                        break;
                    }
            }

            base.WndProc(ref m);
        }
    }
}
