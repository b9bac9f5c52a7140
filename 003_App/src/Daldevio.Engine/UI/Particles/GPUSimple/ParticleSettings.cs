namespace Daldevio.Engine.UI.Particles.GPUSimple
{
	using Microsoft.Xna.Framework;
	using System;
	using System.Reflection;

	[Obfuscation(Exclude = true)]
	public class ParticleSettings
	{
		public int MaxParticles = 100;
		public string TextureName;
		public TimeSpan Duration = TimeSpan.FromSeconds(1);
		public float DurationRandomness;
		public float MinHorizontalVelocity;
		public float MaxHorizontalVelocity;
		public float MinVerticalVelocity;
		public float MaxVerticalVelocity;
		public Vector3 Gravity;
		public Color MinColor = Color.White;
		public Color MaxColor = Color.White;
		public float MinStartSize = 100;
		public float MaxStartSize = 100;
		public float MinEndSize = 100;
		public float MaxEndSize = 100;
	}
}
