/*
 * Marker attribute on top of BaseMarkerAttribute, with an empty body.
 */
namespace Geometry
{
    public sealed class MarkerThreeAttribute : BaseMarkerAttribute
    {
    }
}
