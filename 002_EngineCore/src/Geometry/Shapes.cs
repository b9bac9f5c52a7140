/*
 * Member-less marker attributes naming shape kinds; only CircleShape and RectangleShape share
 * ShapeBase.
 */
namespace Geometry
{
	public class ShapeBase : BaseMarkerAttribute
	{
	}

	public sealed class CircleShape : ShapeBase
	{
	}

	public sealed class RectangleShape : ShapeBase
	{
	}

	public sealed class PointShape : BaseMarkerAttribute
	{
	}

	public sealed class PolygonShape : BaseMarkerAttribute
	{
	}

	public sealed class LineShape : BaseMarkerAttribute
	{
	}
}
