namespace Torsaria.Shared
{
    /// <summary>
    /// States which Torsaria transformations of icon should be done.
    /// </summary>
    public enum DenseMode
    {
        /// <summary>
        /// No transformation is applied to the icon.
        /// </summary>
        None,
        /// <summary>
        /// Resets the boundaries of the SVG to that of what is required for contents.
        /// </summary>
        Box,
        /// <summary>
        /// Converts all SVG shapes (except paths) to paths, to reduce size.
        /// </summary>
        Simplify
    }
}
