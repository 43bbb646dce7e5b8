/*
 * Snapshot of the document's name, its unit system and whether its meshing matches the settings.
 */
namespace Torsaria.Rhino
{
    record class DocumentProps(string Name, string Units, bool HasOptimalMeshing) { }
}
