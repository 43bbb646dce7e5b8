using System.IO;

namespace Torsaria.Shared
{
    /// <summary>
    /// To denote that an action has returned a stream and mime together.
    /// </summary>
    /// <param name="Stream"></param>
    /// <param name="Mime"></param>
    /// <param name="Status"></param>
    public record ActionResponse(Stream Stream, string Mime, int Status = 200);
}
