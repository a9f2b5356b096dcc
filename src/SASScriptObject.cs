using System.Runtime.InteropServices;

using Stardock.ApplicationServices;

namespace DorlaBex
{
    /// <summary>
    /// The object a page reaches as window.external. It closes the page's form with a result and
    /// adds UIs to the display chain.
    /// </summary>
    [ComVisible(true)]
    public class SASScriptObject
    {
        DorlaBexContext mContext;
        SASForm mForm;

        internal static SASScriptObject CreateSasHelper(DorlaBexContext context, SASForm form)
        {
            return new SASScriptObject { mContext = context, mForm = form };
        }

        public void Close(int result)
        {
            mForm.Close((Result)result);
        }

        public void ShowUI(string startUi)
        {
            mContext.AddUIToDisplayChain(startUi);
        }
    }
}
