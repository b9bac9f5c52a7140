/*
 * Marker attribute derived from BaseMarkerAttribute, adding no members of its own.
 */
namespace Geometry
{
    public sealed class MarkerFiveAttribute : BaseMarkerAttribute
    {
    }
}
