using System;
using System.Windows.Forms;
using System.Drawing;

using Stardock.ApplicationServices;

namespace DorlaBex
{
    /// <summary>
    /// A borderless dialog with a shadow. Its content window is subclassed so the custom title area
    /// can drag the form.
    /// </summary>
    class FrameForm : DialogForm
    {

        FrameBrowserSubClass mBrowserSubClass;
        BorderEffect mBorderEffect;

        public FrameForm(DorlaBexContext context, UiDefinition uiDefinition, 
                         IntPtr ownerWnd)
            : base(context, uiDefinition, ownerWnd)
        {
            FormBorderStyle = FormBorderStyle.None;


            //start a timer to wait for the browser to load then do stuff to it
            Timer tm = new Timer();
            tm.Tick += new EventHandler(tm_Tick);
            tm.Interval = 750;
            tm.Start();
        }

        //needed for calculating hit test
        public int TitleBarHeight
        {
            get
            {
                return mUiDefinition.TitleBarHeight;
            }
        }

        protected override void OnApplyWindowEffects()
        {
            mBorderEffect = new BorderEffect(this);
        }

        void tm_Tick(object sender, EventArgs e)
        {

            Timer tm = (Timer)sender;
            // The browser's content windows exist once the page has loaded and the form has shown
            // itself, so the lookup waits for that; the timer is then stopped, so it runs only once.
            if (!this.Visible)
            {
                return;
            }
            tm.Stop();

            //find the most deeply nested browser control inside the window
            //then subclass it
            if (mBrowserSubClass == null)
            {
                mBrowserSubClass = new FrameBrowserSubClass(this);

                // The point (1,1) is used because it sits inside the content. Each step goes one
                // level deeper until no child is found at that point.
                Win32Interop.Point p = new Win32Interop.Point(1, 1);

                IntPtr curWnd = Win32Interop.ChildWindowFromPoint(this.Handle, p);
                IntPtr lastWnd;
                do
                {
                    lastWnd = curWnd;
                    curWnd = Win32Interop.ChildWindowFromPoint(lastWnd, p);

                } while (curWnd != lastWnd);

                mBrowserSubClass.AssignHandle(curWnd);

            }
        }

        protected override bool ShowWithoutActivation => true;
    }
}
