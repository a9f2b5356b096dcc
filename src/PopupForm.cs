/*
 * Shows a borderless, topmost form that stays out of the taskbar, places itself above the
 * bottom-right corner of the primary screen's working area, and never takes activation. Once its
 * timer fires, it closes itself with Result.Timeout.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Stardock.ApplicationServices;

namespace DorlaBex
{
    class PopupForm : DialogForm
    {
        BorderEffect mBorderEffect;
        Timer mTimeoutTimer;
      
        public PopupForm(   DorlaBexContext context, UiDefinition uiDefinition)
            : base(context, uiDefinition, IntPtr.Zero)
        { 
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;

            mTimeoutTimer = new Timer(); 
            mTimeoutTimer.Tick += new EventHandler(OnTimeoutTick);
            // The timeout is configured in seconds but Timer.Interval is in milliseconds, so 10
            // becomes 10000.
            mTimeoutTimer.Interval = mUiDefinition.TimeoutSeconds * 1000;
            mTimeoutTimer.Start();
        }


        protected override void SetFormLocation()
        {
            Rectangle rect = Screen.PrimaryScreen.WorkingArea;
            const int bottomMargin = 15;
            const int rightMargin = 15;
            

            // Example: with a 1920x1040 working area at the origin and a 300x100 client, the form
            // goes to (1920-300-15, 1040-100-15) = (1605, 925).
            int x = rect.Right - this.ClientSize.Width - rightMargin;
            int y = rect.Bottom - this.ClientSize.Height - bottomMargin;
            this.Location = new Point(x, y);
        }

        protected override void OnApplyWindowEffects()
        {
            mBorderEffect = new BorderEffect(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer here prevents a later tick from calling Close on an already
            // closed form.
            mTimeoutTimer.Stop();
            base.OnClosed(e);
        }


        void OnTimeoutTick(object sender, EventArgs e)
        {
            Close(Result.Timeout);
        }
    
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams result = base.CreateParams;
                result.ExStyle |= (int)Win32Interop.WindowStyleFlags.WS_EX_NOACTIVATE;
                return result;
            }
        }

    }
}
