using Daldevio.Engine.Visuals3D;
using Microsoft.Xna.Framework;

namespace Geometry
{
	/// <summary>
	/// Forwards transforms to an instanced model so that it gets drawn with its other instances.
	/// </summary>
	public sealed class InstanceProxy : IMatrixTarget
	{
		public InstancedModel Model;

		public InstanceProxy()
		{
		}

		public InstanceProxy(InstancedModel model)
		{
			Model = model;
		}

		public void ApplyTransform(Renderer renderer, ref Matrix transform)
		{
			// Model must be set first; the parameterless constructor leaves it null.
			Model.Submit(renderer, ref transform);
		}
	}
}
