using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace App.Input
{
		public sealed class SpriteObject : Element
		{
			public const int MaxSprites = 100;
			public int PositionX;
			public int PositionY;
			private float layerDepth;
			public RevealingText Renderer;
			public Action Updated;
			private bool isVisible;
			public SpriteObject(MenuBase e, int f, string g, int h, Color i, int j, int k, byte l, int m, int n, float o) : base(e, f)
			{
				this.layerDepth = o;
				this.Renderer = new RevealingText(e, f, h, i, l, m, n);
				this.PositionX = j;
				this.PositionY = k;
				this.Renderer.SetText(g);
				e.AddItem(this);
			}
			public SpriteObject(MenuBase e, int f, string g, int h, Color i, int j, int k, byte l, int m, int n) : this(e, f, g, h, i, j, k, l, m, n, 0f)
			{
			}
			public SpriteObject(MenuBase e, int f, string g, int h, Color i, Daldevio.Engine.Resources.SpriteLocatorResource j, int k, int l, byte m, int n, int o) : this(e, f, g, h, i, (int)j.Location[0].X + k, (int)j.Location[0].Y + l, m, n, o, 0f)
			{
			}
			public override bool IsVisible
			{
				get
				{
					return this.isVisible;
				}
				set
				{
					this.isVisible = value;
				}
			}
			public override void Update()
			{
				this.Renderer.AdvanceReveal();
				bool flag = this.Updated != null;
				if (flag)
				{
					this.Updated();
				}
			}
			public override void Render(ISpriteBatch e, GraphicsDevice f, GameTime g, bool h)
			{
				this.Renderer.Position.X = (float)this.PositionX;
				this.Renderer.Position.Y = (float)this.PositionY;
				this.Renderer.DrawText(this.layerDepth + 1f);
			}
			public override bool HitTest(ref Point e)
			{
				bool flag = !this.Renderer.Visible;
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					e.X = this.PositionX;
					e.Y = this.PositionY;
					result = true;
				}
				return result;
			}
		}
}
