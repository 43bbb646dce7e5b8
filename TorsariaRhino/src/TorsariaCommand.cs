/*
 * Gives Rhino a command named Torsaria that opens the plug-in's registered panel and reports
 * success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Torsaria.Rhino
{
    /// <summary>
    /// Opens the Torsaria panel.
    /// </summary>
    public class TorsariaCommand : Command
    {
        public override string EnglishName => "Torsaria";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Panels.OpenPanel(typeof(TorsariaPanel).GUID);
            return Result.Success;
        }
    }
}
