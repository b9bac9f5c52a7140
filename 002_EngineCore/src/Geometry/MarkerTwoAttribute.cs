/*
 * Marker attribute extending BaseMarkerAttribute without adding any members.
 */
namespace Geometry
{
    public sealed class MarkerTwoAttribute : BaseMarkerAttribute
    {
    }
}
