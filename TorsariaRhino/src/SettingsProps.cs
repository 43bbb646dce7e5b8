/*
 * Saved settings, round-tripped through JSON. Internals are visible to the Tests assembly.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
namespace Torsaria.Rhino
{
    record class SettingsProps(
        double MinLength,
        string DenseMode,
        bool Combine)
    { }
}
