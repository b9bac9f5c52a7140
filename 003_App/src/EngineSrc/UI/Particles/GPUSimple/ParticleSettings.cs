namespace Daldevio.Engine.UI.Particles.GPUSimple
{
	using System.Reflection;

	[Obfuscation(Exclude = true)]
	public class ParticleSettings
	{
		public int MaxParticles = 100;
		public string TextureName;
	}
}
