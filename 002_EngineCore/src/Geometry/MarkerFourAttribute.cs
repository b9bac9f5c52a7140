/*
 * Marker attribute subclassing BaseMarkerAttribute with no members or behavior added.
 */
namespace Geometry
{
    public sealed class MarkerFourAttribute : BaseMarkerAttribute
    {
    }
}
