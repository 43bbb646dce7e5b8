/*
 * A web view that stays hidden until its first document has loaded. Its WebView2 handler creates
 * an environment through WebView2Helper when none is set, then passes the core view to the helper
 * once base initialization and a yield have finished.
 */
using System.Runtime.CompilerServices;

using Eto;
using Eto.Drawing;
using Eto.Forms;

using Eto.Wpf.Forms.Controls;

using System.Threading.Tasks;
using Torsaria.Shared;

namespace Torsaria.Rhino
{
	[Handler(typeof(CustomWebView2Handler))]
	public class CustomWebView : Eto.Forms.WebView
	{

		public CustomWebView()
		{
			Visible = false;
			Size = new Size(-1, -1);
		}

		protected override void OnDocumentLoaded(WebViewLoadedEventArgs e)
		{
			Visible = true;
			base.OnDocumentLoaded(e);
		}
	}

	public class CustomWebView2Handler : WebView2Handler
	{
        protected override async Task OnInitializeWebView2Async()
		{
			if (Environment == null)
			{
				GetCoreWebView2Environment = () => WebView2Helper.CreateEnvironmentAsync();
			}
            await base.OnInitializeWebView2Async();
			// Yields once before the core view is handed to the helper.
			await Task.Yield();
			WebView2Helper.Init(base.CoreWebView2);
		}

	}

}
