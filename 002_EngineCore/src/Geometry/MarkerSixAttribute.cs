/*
 * Marker attribute deriving from BaseMarkerAttribute; it declares nothing further.
 */
namespace Geometry
{
    public sealed class MarkerSixAttribute : BaseMarkerAttribute
    {
    }
}
