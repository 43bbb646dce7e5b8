/*
 * Serves files embedded as resources under Torsaria.Shared.web. The URL path is turned into a
 * resource name, and the file extension picks the MIME type. Paths with no extension, or ending in
 * a slash, fall back to /index.html. A missing resource yields a null stream and status 404.
 */
using System;
using System.IO;
using System.Reflection;

namespace Torsaria.Shared;

static class StaticContentProvider
{
  /// <summary>
  /// Get static content from resources.
  /// </summary>
  public static ActionResponse Get(Uri url)
  {
    var stream = GetFromResources(url);
    var contentType = GetContentType(url);
    // The content type is still computed for a 404, from the same fixed-up path.
    return new(stream, contentType, stream == null ? 404 : 200);
  }

  private static Stream GetFromResources(Uri url)
  {
    var path = url.AbsolutePath;
    path = FixPath(path);
    // Resource names use dots for folders, so "/js/app.js" becomes
    // "Torsaria.Shared.web.js.app.js".
    var resourcePath = "Torsaria.Shared.web" + path.Replace('/', '.');
    var assembly = typeof(StaticContentProvider).Assembly;
    return assembly.GetManifestResourceStream(resourcePath);
  }

  private static string GetContentType(Uri url)
  {
    var path = url.AbsolutePath;
    path = FixPath(path);
    // Unlisted extensions fall through to application/octet-stream.
    return Path.GetExtension(path).ToLowerInvariant() switch
    {
      ".jpg" => "image/jpeg",
      ".jpeg" => "image/jpeg",
      ".png" => "image/png",
      ".gif" => "image/gif",
      ".svg" => "image/svg+xml",
      ".tiff" => "image/tiff",
      ".js" => "text/javascript",
      ".css" => "text/css",
      ".html" => "text/html",
      ".htm" => "text/html",
      ".xml" => "text/xml",
      ".txt" => "text/plain",
      ".pdf" => "application/pdf",
      ".zip" => "application/zip",
      _ => "application/octet-stream"
    };
  }

  /// <summary>
  /// "/about" and "/docs/" both become "/index.html", while "/js/app.js" is kept as is.
  /// </summary>
  static string FixPath(string path)
  {
    var extension = Path.GetExtension(path);
    if (string.IsNullOrWhiteSpace(extension) || path.EndsWith("/"))
      path = "/index.html";
    return path;
  }
}
