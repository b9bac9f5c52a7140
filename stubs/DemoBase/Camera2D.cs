// Stand-in for Camera2D of the Farseer Physics samples' screen system (FarseerPhysics.DemoBaseXNA.ScreenSystem),
// written from the game's calls.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.DemoBaseXNA.ScreenSystem
{
	/// <summary>
	/// The screen manager's camera over the physics world (y up). Position follows TargetPosition; the static
	/// View and Projection always show the current Position and Zoom, for the game's effects.
	/// </summary>
	public class Camera2D
	{
		// World units from the bottom to the top of the screen at zoom 1: the game's 10.5-unit sprites fill a tenth
		// of it; its zoom range 0.25 to 2 then shows 400 down to 50 units.
		private const float ViewHeight = 100f;

		private Vector2 position;
		private Vector2 targetPosition;
		private float zoom = 1f;
		private float targetZoom = 1f;
		private float aspectRatio = 16f / 9f;

		public Camera2D()
		{
			MinZoom = 0.1f;
			MaxZoom = 10f;
			MinPosition = new Vector2(-10000f, -10000f);
			MaxPosition = new Vector2(10000f, 10000f);
			MoveRate = new Vector2(5f, 5f);
			SmoothingSpeed = 0.5f;
			UpdateMatrices();
		}

		/// <summary>World to camera: centres Position and scales by Zoom.</summary>
		public static Matrix View { get; private set; }

		/// <summary>Orthographic, ViewHeight units high at zoom 1, with the back buffer's aspect ratio; z from -1 to 1.</summary>
		public static Matrix Projection { get; private set; }

		/// <summary>Setting it moves the camera at once.</summary>
		public Vector2 Position
		{
			get { return position; }
			set
			{
				position = Vector2.Clamp(value, MinPosition, MaxPosition);
				UpdateMatrices();
			}
		}

		/// <summary>Where Position moves to, at MoveRate times SmoothingSpeed of the distance per second.</summary>
		public Vector2 TargetPosition
		{
			get { return targetPosition; }
			set { targetPosition = Vector2.Clamp(value, MinPosition, MaxPosition); }
		}

		/// <summary>Position stops following while within this distance of the target, per axis.</summary>
		public Vector2 TargetPositionTolerance { get; set; }

		public Vector2 MinPosition { get; set; }

		public Vector2 MaxPosition { get; set; }

		public Vector2 MoveRate { get; set; }

		public float SmoothingSpeed { get; set; }

		public float MinZoom { get; set; }

		public float MaxZoom { get; set; }

		/// <summary>Setting it zooms at once, within MinZoom and MaxZoom.</summary>
		public float Zoom
		{
			get { return zoom; }
			set
			{
				zoom = MathHelper.Clamp(value, MinZoom, MaxZoom);
				targetZoom = zoom;
				UpdateMatrices();
			}
		}

		/// <summary>Glides back to the origin and to zoom 1.</summary>
		public void SmoothResetCamera()
		{
			TargetPosition = Vector2.Zero;
			targetZoom = MathHelper.Clamp(1f, MinZoom, MaxZoom);
		}

		internal void Update(float elapsedSeconds, float aspectRatio)
		{
			this.aspectRatio = aspectRatio;
			Vector2 offset = targetPosition - position;
			if (Math.Abs(offset.X) <= TargetPositionTolerance.X)
			{
				offset.X = 0f;
			}
			if (Math.Abs(offset.Y) <= TargetPositionTolerance.Y)
			{
				offset.Y = 0f;
			}
			Vector2 rate = MoveRate * SmoothingSpeed * elapsedSeconds;
			position = Vector2.Clamp(position + offset * Vector2.Min(rate, Vector2.One), MinPosition, MaxPosition);
			zoom += (targetZoom - zoom) * Math.Min(rate.X, 1f);
			UpdateMatrices();
		}

		private void UpdateMatrices()
		{
			View = Matrix.CreateTranslation(-position.X, -position.Y, 0f) * Matrix.CreateScale(zoom, zoom, 1f);
			Projection = Matrix.CreateOrthographic(ViewHeight * aspectRatio, ViewHeight, -1f, 1f);
		}
	}
}
