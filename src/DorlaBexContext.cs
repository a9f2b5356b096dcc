using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Stardock.ApplicationServices;

namespace DorlaBex
{
    /// <summary>
    /// Runs the display chain: it creates the form of each UI in turn once the message loop has
    /// started, takes each closed form's result, and ends the thread when the chain is empty. The
    /// forms show themselves when their pages have loaded. The product is the one Sas was
    /// initialised with.
    /// </summary>
    class DorlaBexContext : ApplicationContext
    {
        readonly IntPtr mOwnerWnd;
        readonly Queue<string> mDisplayChain = new Queue<string>();

        public DorlaBexContext(int productId, string productName, string companyName, IntPtr ownerWnd)
        {
            mOwnerWnd = ownerWnd;

            // The chain starts once Application.Run has started the loop, so that an empty chain
            // can end it.
            Application.Idle += OnFirstIdle;
        }

        /// <summary>
        /// Makes the forms top-most when there is no owner, so they are not lost behind other
        /// windows.
        /// </summary>
        public bool ForceTopMostWhenNoOwner { get; set; }

        /// <summary>
        /// The result of the last UI of the chain; Failure for a UI that is not defined.
        /// </summary>
        public Result Result { get; private set; } = Result.Succeeded;

        public void AddUIToDisplayChain(string startUi)
        {
            mDisplayChain.Enqueue(startUi);
        }

        void OnFirstIdle(object sender, EventArgs e)
        {
            Application.Idle -= OnFirstIdle;
            ShowNextUI();
        }

        void ShowNextUI()
        {
            while (mDisplayChain.Count > 0)
            {
                UiDefinition uiDefinition = UiDefinition.Load(mDisplayChain.Dequeue());
                if (uiDefinition == null)
                {
                    Result = Result.Failure;
                    continue;
                }

                SASForm form;
                switch (uiDefinition.Type)
                {
                    case UiDefinition.UiType.Frame:
                        form = new FrameForm(this, uiDefinition, mOwnerWnd);
                        break;
                    case UiDefinition.UiType.Popup:
                        form = new PopupForm(this, uiDefinition);
                        break;
                    default:
                        form = new DialogForm(this, uiDefinition, mOwnerWnd);
                        break;
                }

                if (ForceTopMostWhenNoOwner && mOwnerWnd == IntPtr.Zero)
                {
                    form.TopMost = true;
                }

                form.FormClosed += OnFormClosed;
                return;
            }

            ExitThread();
        }

        void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            Result = ((SASForm)sender).Result;
            ShowNextUI();
        }
    }
}
