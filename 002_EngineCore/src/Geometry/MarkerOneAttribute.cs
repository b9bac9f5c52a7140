/*
 * Member-less marker attribute that inherits everything from BaseMarkerAttribute.
 */
namespace Geometry
{
    public sealed class MarkerOneAttribute : BaseMarkerAttribute
    {
    }
}
