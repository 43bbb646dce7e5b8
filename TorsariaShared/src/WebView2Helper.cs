/*
 * Sets up a WebView2 control so that requests under WebViewHandler.Url are answered in-process by
 * WebViewHandler rather than over the network. Links that ask for a new window open in the system
 * browser instead. WebViewHandler.Instance must be set before Init runs. Init registers its hooks
 * and then calls WebViewHandler.Navigate.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Torsaria.Shared;

public static class WebView2Helper
{
  /// <summary>
  /// Create a WebView2 environment with custom settings.
  /// </summary>
  public static async Task<CoreWebView2Environment> CreateEnvironmentAsync()
  {
    var userPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    // Browser data goes to a "torsaria" folder under the user's local Temp folder.
    var tempPath = Path.Combine(userPath, "AppData", "Local", "Temp");
    var dataFolder = Path.Combine(tempPath, "torsaria");
    var options = new CoreWebView2EnvironmentOptions
    {
      AllowSingleSignOnUsingOSPrimaryAccount = true,
    };
    // A null browser folder tells WebView2 to use the installed runtime.
    return await CoreWebView2Environment.CreateAsync(null, dataFolder, options);
  }

  /// <summary>
  /// Initialize the WebView2 with custom settings and hooks.
  /// </summary>
  public static void Init(CoreWebView2 coreWebView2)
  {
    var handler = WebViewHandler.Instance ?? throw new Exception("WebViewHandler not initialized.");
    var settings = coreWebView2.Settings;
    settings.IsStatusBarEnabled = false;
    // The user agent is the handler's Host value followed by "-win".
    settings.UserAgent = handler.Host + "-win";
    coreWebView2.AddWebResourceRequestedFilter(WebViewHandler.Url + "/*", CoreWebView2WebResourceContext.All);
    coreWebView2.WebResourceRequested += async (s, e) =>
    {
      // The deferral holds the request open across the await and is completed only after Response
      // is set.
      var deferral = e.GetDeferral();
      var webViewHandler = WebViewHandler.Instance ?? throw new Exception("WebViewHandler not initialized.");
      var uri = new Uri(e.Request.Uri);
      var body = e.Request.Content;
      var (stream, mime, status, phrase) = await webViewHandler.HandleUrlAsync(uri, body);
      // no-cache makes the control ask the handler again on every request rather than reuse stored
      // content.
      var headers = "Content-Type: " + mime + "\nCache-Control: no-cache";
      e.Response = coreWebView2.Environment.CreateWebResourceResponse(stream, status, phrase, headers);
      deferral.Complete();
    };
    coreWebView2.NewWindowRequested += OnNewWindowRequested;
    WebViewHandler.Navigate(null);
  }

  internal static void OnNewWindowRequested(object s, CoreWebView2NewWindowRequestedEventArgs e)
  {
    // Open the url in the default browser.
    e.Handled = true;
    // Handled is already true, so a malformed or non-http(s) link opens nothing at all.
    if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri))
      return;
    if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
      return;
    Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
  }
}
