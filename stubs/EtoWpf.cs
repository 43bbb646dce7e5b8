// Stand-in for Eto.Wpf, Eto's WPF platform: it is not served, and WPF does not run here. It holds
// only the members of WebView2Handler that CustomWebView2Handler uses, so the plug-in builds; it
// shows nothing. Inside Rhino on Windows the real Eto.Wpf is used.
using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace Eto.Wpf.Forms.Controls
{
    public class WebView2Handler
    {
        public CoreWebView2Environment Environment { get; set; }

        public Func<Task<CoreWebView2Environment>> GetCoreWebView2Environment { get; set; }

        public CoreWebView2 CoreWebView2 { get; protected set; }

        protected virtual Task OnInitializeWebView2Async() => Task.CompletedTask;
    }
}
