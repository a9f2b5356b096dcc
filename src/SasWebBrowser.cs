using System.Windows.Forms;

namespace DorlaBex
{
    /// <summary>
    /// The browser control of the UI forms.
    /// </summary>
    class SasWebBrowser : WebBrowser
    {
    }
}
