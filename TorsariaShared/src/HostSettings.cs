/*
 * Record holding host quality, dense mode and texture export choices.
 */
namespace Torsaria.Shared;

public record HostSettings(
  Quality Quality,
  DenseMode DenseMode,
  bool ExportTextures);
