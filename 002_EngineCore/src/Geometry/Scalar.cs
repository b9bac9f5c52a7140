/*
 * Declares an empty ComponentBase subclass and a class holding one mutable float.
 */
namespace Geometry {
internal sealed class DefaultComponent : ComponentBase
	{
	}

    public sealed class Scalar
	{
		public float Value;
	}
}
