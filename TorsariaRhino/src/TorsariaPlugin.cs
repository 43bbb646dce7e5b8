using System;

using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

using Torsaria.Shared;

namespace Torsaria.Rhino
{
    /// <summary>
    /// Rhino creates the plug-in once, when it loads it; its Settings are where Actions keeps the
    /// page's settings and items.
    /// </summary>
    public class TorsariaPlugin : PlugIn
    {
        public static TorsariaPlugin Instance { get; private set; }

        public TorsariaPlugin()
        {
            Instance = this;
            Panels.RegisterPanel(this, typeof(TorsariaPanel), "Torsaria", null);
        }

        /// <summary>
        /// Joins the page's actions on the document to the web view; navigate sets the web view's
        /// address.
        /// </summary>
        public void InitWebView(RhinoDoc doc, Action<Uri> navigate)
        {
            WebViewHandler.Init(new WebViewHandler(new Actions(doc), navigate, "rhino"));
        }
    }
}
