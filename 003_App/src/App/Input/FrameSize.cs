/*
 * Stores a frame's width and height, taken from a lens viewport, and mirrors each into a Vector2
 * render size.
 */
namespace App.Input
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	public sealed class FrameSize
	{
		private float height;
		private float width;
		private Vector2 renderSize;

		public FrameSize(Lens lens)
		{
			Width = lens.Viewport.Width;
			Height = lens.Viewport.Height;
		}

		public float Height
		{
			get { return height; }
			set { height = value; renderSize.Y = value; }
		}

		public float Width
		{
			get { return width; }
			set { width = value; renderSize.X = value; }
		}

		/// <summary>
		/// Setting RenderSize directly leaves Width and Height unchanged, so the two can differ
		/// afterwards.
		/// </summary>
		public Vector2 RenderSize
		{
			get { return renderSize; }
			set { renderSize = value; }
		}
	}
}
