/*
 * Declares an empty internal sealed class that has only a parameterless constructor.
 */
namespace Geometry {
internal sealed class Marker
	{
		public Marker ()
		{
		}

        }
}
