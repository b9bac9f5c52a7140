/*
 * Scene view whose ReleaseResources overload runs the base per-frame release, then draws the
 * engine's entries into the given batch context.
 */
using System;

namespace App.Input
{
	public sealed class SceneViewControl : SceneViewBase, IDisposable
	{
		public SceneViewControl(OrbitCamera camera, ViewportKey viewport) : base(camera, viewport)
        {
		}
		public void Initialize()
		{
		}
		public new void Dispose()
		{
		}
		public void ReleaseResources(BatchContext context)
		{
			ReleaseResources();
			GetEngine().DrawEntries(context);
		}
	}
}
