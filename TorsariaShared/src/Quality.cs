/*
 * Lists three quality levels, Low, Medium and High, valued 0 to 2.
 */
namespace Torsaria.Shared
{
    public enum Quality
    {
        Low,
        Medium,
        High
    }
}
