/*
 * Record describing a document's name, units and optimal meshing flag.
 */
namespace Torsaria.Shared;

public record DocumentProps(
  string Name,
  string Units,
  bool HasOptimalMeshing);
