/*
 * A mutable set of beam effect settings whose defaults are 100 active, a one-second duration,
 * white colours, size 100 and alpha blending.
 */
namespace Daldevio.Engine.UI.Effects.Beam
{
	using App.Input;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Reflection;

	[Obfuscation(Exclude = true)]
	public class BeamSettings
	{
		/// <summary>
		/// As a ushort, this value can never exceed 65535.
		/// </summary>
		public ushort MaxActive = 100;
		public TimeSpan Duration = TimeSpan.FromSeconds(1);
		/// <summary>
		/// Defaults to 0, as does FadeTime.
		/// </summary>
		public float DurationRandomness;
		public float EmitterVelocitySensitivity = 1;
		public Color MinColor = Color.White;
		public Color MaxColor = Color.White;
		public float MinStartSize = 100;
		public float MaxStartSize = 100;
		public float MinEndSize = 100;
		public float MaxEndSize = 100;
		public int DrawOrder = 100;
		public string TextureName;
		public float T0, T1, T2, T3;
		public float S0, S1, S2, S3;
		public float VScale, VSpeed;
		/// <summary>
		/// With an inverse-source-alpha destination, the result is source times alpha plus
		/// destination times one minus alpha.
		/// </summary>
		public Blend SourceBlend = Blend.SourceAlpha;
		public Blend DestinationBlend = Blend.InverseSourceAlpha;
		public float FadeTime;
	}
}
