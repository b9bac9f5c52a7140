/*
 * Draws and hit-tests one sprite-backed menu control whose sprite frame and label follow
 * caller-supplied hover and pressed indexes. Render polls GetHoverIndex and GetPressedIndex and
 * caches the results. HandleThumbstick, HitTest and the bounds and transform methods then use
 * those cached values, so they reflect the most recent Render call. Input callbacks (Clicked,
 * Pressed, KeyPressed) and the per-update Activated callback are optional delegates that are
 * invoked only when set. Visibility is stored entirely on the owned RevealingText label.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Daldevio;
using Daldevio.Engine;
using Daldevio.Engine.UI;
using Daldevio.Engine.UI.Effects.Beam;
using Daldevio.Engine.Resources;
namespace App.Input
{
	public sealed class BeamControl : InputElement
	{
		public int X;

		public int Y;

		/// <summary>
		/// Added to X and Y wherever the sprite is drawn, hit-tested or bounded, but not in the
		/// transforms, which use X and Y alone.
		/// </summary>
		private int offsetX;

		private int offsetY;

		private Single depth;

		private Int32 spriteId;

		/// <summary>
		/// Label anchor in the same space as X and Y; Render adds the sprite frame's offset and
		/// offsetX/offsetY to it.
		/// </summary>
		public Int32 Right;

		public Int32 Bottom;

		public RevealingText Label;

		public System.Action<ButtonBinding> Clicked;

		public System.Action<ButtonBinding> Pressed;

		public System.Action<StickInput> KeyPressed;

		/// <summary>
		/// Frame index cached by Render; -1 means no hover frame is drawn, and the bounds methods
		/// then fall back to frame 0.
		/// </summary>
		private Int32 hoverIndex;

		private Int32 pressedIndex;

		public System.Func<Int32> GetHoverIndex;

		public System.Func<Int32> GetPressedIndex;

		public System.Action Activated;

		/// <summary>
		/// Scratch quad reused by every DrawQuads/Flush pair, so drawing allocates nothing per
		/// frame.
		/// </summary>
		private VertexPositionColorTexture[] quadVertices = new VertexPositionColorTexture[4];

		public const int DefaultCapacity = 100;

		public BeamControl(MenuBase menu, Int32 slot, Int32 spriteId, Int32 x, Int32 y, String text, Int32 fontId, Color textColor, Int32 labelOffsetX, Int32 labelOffsetY, Byte textStyle, Int32 textParam1, Int32 textParam2, Boolean enabled, Single depth) : base(menu, slot)
		{
			this.depth = depth;
			this.spriteId = spriteId;
			this.X = x;
			this.Y = y;
			this.offsetX = 0;
			this.offsetY = 0;
			this.enabled = enabled;
			this.Label = new RevealingText(menu, slot, fontId, textColor, textStyle, textParam1, textParam2);
			this.Right = x + labelOffsetX;
			this.Bottom = y + labelOffsetY;
			this.Label.SetText(text);
			// Registration makes this control reachable by the menu's focus handling; the returned
			// index is not kept.
			Int32 focusIndex = menu.RegisterFocusable(this);
		}

		public BeamControl(MenuBase menu, Int32 slot, Int32 spriteId, Int32 x, Int32 y, String text, Int32 fontId, Color textColor, Int32 labelOffsetX, Int32 labelOffsetY, Byte textStyle, Int32 textParam1, Int32 textParam2, Boolean enabled) : this(menu, slot, spriteId, x, y, text, fontId, textColor, labelOffsetX, labelOffsetY, textStyle, textParam1, textParam2, enabled, 0f)
		{
		}

		public BeamControl(MenuBase menu, Int32 slot, Int32 spriteId, SpriteLocatorResource locator, String text, Int32 fontId, Color textColor, Int32 labelOffsetX, Int32 labelOffsetY, Byte textStyle, Int32 textParam1, Int32 textParam2, Boolean enabled) : base(menu, slot)
		{
			this.spriteId = spriteId;
			Vector2 location = locator.Location[0];
			this.X = (Int32)location.X;
			this.Y = (Int32)location.Y;
			// Cancelling the locator position puts the drawn sprite at the menu origin, while the
			// label keeps only its relative offset. For example, location (120, 40) with
			// labelOffsetX 8 gives Right 128, so the label X is frameOffset + 128 - 120 =
			// frameOffset + 8.
			this.offsetX = -this.X;
			this.offsetY = -this.Y;
			this.enabled = enabled;
			this.Label = new RevealingText(menu, slot, fontId, textColor, textStyle, textParam1, textParam2);
			this.Right = this.X + labelOffsetX;
			this.Bottom = this.Y + labelOffsetY;
			this.Label.SetText(text);
			menu.RegisterFocusable(this);
		}

		public override bool IsVisible
		{
			get
			{
				return this.Label.Visible;
			}
			set
			{
				this.Label.Visible = value;
			}
		}

		/// <summary>
		/// The result depends only on whether a KeyPressed handler is attached; the button argument
		/// is not consulted.
		/// </summary>
		public override Boolean IsButtonDown(Buttons button)
		{
			return !(this.KeyPressed == null);
		}

		public override void Update()
		{
			// The reveal advances one step per update, then Activated runs on every update for as
			// long as it is set.
			this.Label.AdvanceReveal();
			if (this.Activated != null)
			{
				this.Activated();
			}
		}

		public override void Render(ISpriteBatch batch, GraphicsDevice device, GameTime gameTime, Boolean selected)
		{
			// Polled on each frame; the cached value also drives HitTest and the bounds queries
			// until the next Render.
			this.hoverIndex = ((this.GetHoverIndex != null) ? this.GetHoverIndex() : -1);
			Point labelOffset = default(Point);
			Int32 frame = 0;
			SpriteSheet sheet = this.owner.CurrentTransform.get_Drawer();
			Int32 spriteIndex = sheet.GetSpriteIndex(this.spriteId);
			if (this.hoverIndex >= 0)
			{
				batch.DrawQuads(this.Slot, spriteIndex, this.hoverIndex, this.X + this.offsetX, this.Y + this.offsetY, this.depth, Color.White, 0, this.quadVertices);
				batch.Flush(this.quadVertices);
				frame = this.hoverIndex;
			}
			// With no hover, frame stays 0, so the label is still placed by frame 0's offset even
			// though no sprite is drawn.
			labelOffset = sheet.GetOffset(spriteIndex, frame);
			this.Label.Position.X = labelOffset.X + this.Right + this.offsetX;
			this.Label.Position.Y = labelOffset.Y + this.Bottom + this.offsetY;
			// The hover sprite is drawn at depth, the label at depth+1 and the pressed sprite at
			// depth+2, which sets their layering order.
			this.Label.DrawText(this.depth + 1f);
			// The pressed index is read after the label is drawn and is cached for HitTest in the
			// same way as hoverIndex.
			this.pressedIndex = ((this.GetPressedIndex != null) ? this.GetPressedIndex() : -1);
			if (this.pressedIndex >= 0)
			{
				batch.DrawQuads(this.Slot, spriteIndex, this.pressedIndex, this.X + this.offsetX, this.Y + this.offsetY, this.depth + 2f, Color.White, 0, this.quadVertices);
				batch.Flush(this.quadVertices);
			}
		}

		public override Boolean HandleThumbstick(PlayerIndex player, Single x, Single y)
		{
			if (!this.IsVisible)
			{
				return false;
			}
			// The hit area is the current hover frame, or frame 0 when nothing hovers, at the
			// offset draw position.
			if (!this.get_Layout().Contains(x, y, this.spriteId, (this.hoverIndex >= 0) ? this.hoverIndex : 0, this.X + this.offsetX, this.Y + this.offsetY))
			{
				return false;
			}
			return true;
		}

		public override Boolean HandleButtonPress(PlayerIndex player, Single x, Single y, Buttons button)
		{
			// The visibility and area test is reused, so Clicked fires only for presses that land
			// on the sprite, and false lets the caller try other elements.
			if (!this.HandleThumbstick(player, x, y))
			{
				return false;
			}
			if (this.Clicked != null)
			{
				this.Clicked(new ButtonBinding(player, button));
			}
			return true;
		}

		public override void ButtonReleased(PlayerIndex player, Buttons button)
		{
			if (this.Pressed != null)
			{
				this.Pressed(new ButtonBinding(player, button));
			}
		}

		public override void ProcessInput(StickInput input)
		{
			if (this.KeyPressed != null)
			{
				this.KeyPressed(input);
			}
		}

		internal Rectangle GetItemBounds(Int32 frame)
		{
			return this.get_Layout().GetBounds(this.spriteId, frame);
		}

		/// <summary>
		/// Returns the centre of the hover frame first, then of the pressed frame; with neither
		/// cached, point is left unchanged and false is returned.
		/// </summary>
		public override Boolean HitTest(ref Point point)
		{
			if (this.hoverIndex >= 0)
			{
				Rectangle hoverBounds;
				this.get_Layout().GetBounds(this.spriteId, this.hoverIndex, this.X + this.offsetX, this.Y + this.offsetY, out hoverBounds);
				point = hoverBounds.Center;
				return true;
			}
			if (this.pressedIndex >= 0)
			{
				Rectangle pressedBounds;
				this.get_Layout().GetBounds(this.spriteId, this.pressedIndex, this.X + this.offsetX, this.Y + this.offsetY, out pressedBounds);
				point = pressedBounds.Center;
				return true;
			}
			return false;
		}

		public override void GetBounds(out Rectangle bounds)
		{
			// The bounds are computed in menu-local space and then shifted by the owner's Origin
			// into the owner's outer space.
			this.owner.CurrentTransform.get_Drawer().GetBounds(this.spriteId, (this.hoverIndex < 0) ? 0 : this.hoverIndex, this.X + this.offsetX, this.Y + this.offsetY, out bounds);
			Point origin = this.owner.Origin;
			bounds.X += origin.X;
			bounds.Y += origin.Y;
		}

		public override void GetInnerBounds(out Rectangle bounds)
		{
			SpriteBounds[] frames = this.owner.ExportVertices();
			// When the owner exports frame data and Priority is non-negative, that entry's bounds
			// win; otherwise the plain sprite bounds are used.
			if (frames != null && this.Priority >= 0)
			{
				bounds = frames[this.Priority].ComputeFrameBounds(this.owner, this.Slot);
				return;
			}
			this.GetBounds(out bounds);
		}

		public override void GetTransform(out Matrix transform)
		{
			Matrix translation = Matrix.CreateTranslation((Single)this.X, (Single)this.Y, 0f);
			Matrix menuMatrix;
			this.owner.GetMatrix(this.Slot, out menuMatrix);
			// The control translation is applied before the menu matrix, placing X and Y inside
			// the menu's transform.
			Matrix.Multiply(ref translation, ref menuMatrix, out transform);
		}

		public override void GetInverseTransform(out Matrix transform)
		{
			Rectangle bounds;
			this.get_Layout().GetBounds(this.spriteId, (this.hoverIndex >= 0) ? this.hoverIndex : 0, this.X, this.Y, out bounds);
			// The pivot sits 40% across and 30% down the frame. For example, bounds of 100x50 at X
			// 10 and Y 20 give (50, 35).
			Matrix translation = Matrix.CreateTranslation((Single)this.X + (Single)bounds.Width * 0.4f, (Single)this.Y + (Single)bounds.Height * 0.3f, 0f);
			Matrix menuMatrix;
			this.owner.GetMatrix(this.Slot, out menuMatrix);
			Matrix.Multiply(ref translation, ref menuMatrix, out transform);
		}
	}
}
