using System.Runtime.InteropServices;

using Eto.Forms;

using Rhino;

namespace Torsaria.Rhino
{
    /// <summary>
    /// Shows the page in a web view, its actions working on the active document.
    /// </summary>
    [Guid("5b0f3c1e-8d47-4a26-9e3b-71c2a4f6d809")]
    public class TorsariaPanel : Panel
    {
        public TorsariaPanel()
        {
            var webView = new CustomWebView();
            Content = webView;
            TorsariaPlugin.Instance.InitWebView(RhinoDoc.ActiveDoc, uri => webView.Url = uri);
        }
    }
}
