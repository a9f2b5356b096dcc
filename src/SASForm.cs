using System;
using System.Drawing;
using System.Windows.Forms;

using Stardock.ApplicationServices;

namespace DorlaBex
{
    /// <summary>
    /// The base of the UI forms. It keeps the result that the form closed with, for the context.
    /// </summary>
    class SASForm : Form
    {
        protected DorlaBexContext mContext;
        protected UiDefinition mUiDefinition;

        public SASForm(DorlaBexContext context, UiDefinition uiDefinition)
        {
            mContext = context;
            mUiDefinition = uiDefinition;
        }

        /// <summary>
        /// The result the form closed with. A form the user closes reports Cancelled.
        /// </summary>
        public Result Result { get; private set; } = Result.Cancelled;

        public void Close(Result result)
        {
            Result = result;
            Close();
        }

        /// <summary>
        /// The top-left that centres a dialog of this size on center, moved inside the working area
        /// of the screen that holds center.
        /// </summary>
        public static Point GetCleanDialogPoint(int width, int height, Point center)
        {
            Rectangle area = Screen.FromPoint(center).WorkingArea;

            int x = center.X - (width / 2);
            int y = center.Y - (height / 2);

            x = Math.Max(area.Left, Math.Min(x, area.Right - width));
            y = Math.Max(area.Top, Math.Min(y, area.Bottom - height));

            return new Point(x, y);
        }
    }
}
