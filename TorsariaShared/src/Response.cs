using System.IO;

namespace Torsaria.Shared
{
    /// <summary>
    /// To denote that the webview handler has returned a stream and mime together.
    /// </summary>
    /// <param name="Stream"></param>
    /// <param name="Mime"></param>
    /// <param name="Status"></param>
    public record Response(Stream Stream, string Mime, int Status, string Phrase);
}
