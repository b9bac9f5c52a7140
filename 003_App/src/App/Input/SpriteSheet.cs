/*
 * Draws sprites from a sprite-map resource, tests points against sprite pixels, and draws bitmap
 * text from font items of a map. Methods that take a "sprite" argument translate it through
 * itemIndices, which the constructor builds from names. Methods that take an "item" argument index
 * spriteMap.SpriteItems directly. Each item frame has a source rectangle in the atlas and an
 * offset, and a destination is normally the position plus that offset, at the source size. Most
 * draws either go to a RenderTarget through DrawSprite, or write a quad into a caller's vertex
 * array at vertexOffset through RenderTarget.AddTransformedQuad.
 */
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace App.Input
{
	// Element used to display a sprite.

	public sealed class SpriteSheet : ITileRenderer
	{
		/// <summary>
		/// Maps caller sprite numbers, in the order of the names given to the constructor, to
		/// positions in spriteMap.SpriteItems. It stays null when no names are given, so every
		/// sprite-taking method then throws NullReferenceException.
		/// </summary>
		int[] itemIndices;
		SpriteMapResource spriteMap;

		public SpriteSheet(SpriteMapResource map, string[] spriteNames)
		{
			spriteMap = map;
			if (spriteNames != null)
			{
				itemIndices = new int[spriteNames.Length];
				for (int index = 0; index < spriteNames.Length; index++)
				{
					string name = spriteNames[index];
					itemIndices[index] = map.SpriteNameToItemMap[name];
				}
			}
		}

		public Rectangle GetBounds(int sprite, int frame)
		{
			int item = itemIndices[sprite];
			return spriteMap.SpriteItems[item].Rectangles[frame];
		}

		/// <summary>
		/// Unlike GetBounds, this takes an item index directly and skips itemIndices.
		/// </summary>
		public Point GetOffset(int item, int frame)
		{
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Point[] offsets = spriteItem.Offsets;
			Point offset = offsets[frame];
			return offset;
		}

		/// <summary>
		/// Returns the number of frames of the sprite's item, which is the length of its rectangle
		/// array.
		/// </summary>
		public int GetIndex(int sprite)
		{
			int item = itemIndices[sprite];
			return spriteMap.SpriteItems[item].Rectangles.Length;
		}

		public int GetSpriteIndex(int sprite)
		{
			int item = itemIndices[sprite];
			return item;
		}

		public SpriteItemResource GetSpriteItem(int sprite)
		{
			int item = itemIndices[sprite];
			return spriteMap.SpriteItems[item];
		}

		/// <summary>
		/// Draws every item in the map at its own offset, with no extra position, using each item's
		/// LayerBias as the layer.
		/// </summary>
		public void DrawAllItems(RenderTarget target, int frame, bool loop)
		{
			SpriteItemResource[] items = spriteMap.SpriteItems;
			foreach (SpriteItemResource spriteItem in items)
			{
				Rectangle[] rectangles = spriteItem.Rectangles;
				Point[] offsets = spriteItem.Offsets;
				int frameCount = rectangles.Length;
				int chosen;
				// For each item, the requested frame is either clamped to the last frame or
				// wrapped. With 4 frames and frame 6, the clamp gives 3 and the loop gives 2.
				// There is no lower clamp, so a negative frame gives a negative index. An item
				// with no frames fails either way, from index -1 or from modulo by zero.
				if (!loop)
				{
					if (frame >= frameCount)
					{
						chosen = frameCount - 1;
					}
					else
					{
						chosen = frame;
					}
				}
				else
				{
					chosen = frame % frameCount;
				}
				int frameIndex = chosen;
				Rectangle source = rectangles[frameIndex];
				Point offset = offsets[frameIndex];
				Rectangle destination = new Rectangle(offset.X, offset.Y, source.Width, source.Height);
				target.DrawSprite(spriteMap.SpriteMap, spriteMap.NormalMap, destination, source, Microsoft.Xna.Framework.Color.White, spriteItem.LayerBias);
			}
		}

		/// <summary>
		/// Uses the same frame choice and placement as DrawAllItems, but only for the item indices
		/// listed in SpriteGroups[group].
		/// </summary>
		internal void DrawGroup(RenderTarget target, int group, int frame, bool loop)
		{
			SpriteItemResource[] items = spriteMap.SpriteItems;
			int[] members = spriteMap.SpriteGroups[group];
			foreach (int member in members)
			{
				SpriteItemResource spriteItem = items[member];
				Rectangle[] rectangles = spriteItem.Rectangles;
				Point[] offsets = spriteItem.Offsets;
				int frameCount = rectangles.Length;
				int chosen;
				if (!loop)
				{
					if (frame >= frameCount)
					{
						chosen = frameCount - 1;
					}
					else
					{
						chosen = frame;
					}
				}
				else
				{
					chosen = frame % frameCount;
				}
				int frameIndex = chosen;
				Rectangle source = rectangles[frameIndex];
				Point offset = offsets[frameIndex];
				Rectangle destination = new Rectangle(offset.X, offset.Y, source.Width, source.Height);
				target.DrawSprite(spriteMap.SpriteMap, spriteMap.NormalMap, destination, source, Microsoft.Xna.Framework.Color.White, spriteItem.LayerBias);
			}
		}

		public void DrawTile(RenderTarget target, int item, int frame, int x, int y, float layer)
		{
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			Rectangle destination = new Rectangle(x + offset.X, y + offset.Y, source.Width, source.Height);
			target.DrawSprite(spriteMap.SpriteMap, spriteMap.NormalMap, destination, source, Microsoft.Xna.Framework.Color.White, layer);
		}

		public void DrawIndexed(RenderTarget target, int sprite, int frame, int x, int y, float layer)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			Rectangle destination = new Rectangle(x + offset.X, y + offset.Y, source.Width, source.Height);
			target.DrawSprite(spriteMap.SpriteMap, spriteMap.NormalMap, destination, source, Microsoft.Xna.Framework.Color.White, layer);
		}

		/// <summary>
		/// Only the size is scaled, and it is truncated to int. The offset is not scaled. A source
		/// 10 wide at scale 1.5 draws 15 wide.
		/// </summary>
		internal void DrawIndexedScaled(RenderTarget target, int sprite, int frame, int x, int y, float scale, float layer)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			Rectangle destination = new Rectangle(x + offset.X, y + offset.Y, (int)(source.Width * scale), (int)(source.Height * scale));
			target.DrawSprite(spriteMap.SpriteMap, spriteMap.NormalMap, destination, source, Microsoft.Xna.Framework.Color.White, layer);
		}

		public void DrawIndexedAtProgress(RenderTarget target, int sprite, float progress, int x, int y, float layer)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			// Maps progress in 0..1 to a frame. With 5 frames, progress 0.6 gives (int)2.4 = 2,
			// and only progress 1 reaches the last frame. Values above 1 or below 0 index outside
			// the array.
			int frame = (int)(progress * (rectangles.Length - 1));
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			Rectangle destination = new Rectangle(x + offset.X, y + offset.Y, source.Width, source.Height);
			target.DrawSprite(spriteMap.SpriteMap, spriteMap.NormalMap, destination, source, Microsoft.Xna.Framework.Color.White, layer);
		}

		/// <summary>
		/// Uses the texture argument rather than the map's texture, and places the quad through
		/// transform instead of a render target.
		/// </summary>
		public void DrawTransformed(Texture2D texture, int sprite, int frame, int x, int y, ref Matrix transform, int vertexOffset, VertexPositionColorTexture[] vertices)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			Rectangle destination = new Rectangle(x + offset.X, y + offset.Y, source.Width, source.Height);
			RenderTarget.AddTransformedQuad(ref transform, destination, source, Microsoft.Xna.Framework.Color.White, vertexOffset, vertices, texture);
		}

		public void DrawColored(Texture2D texture, int item, int frame, int x, int y, ref Matrix transform, Microsoft.Xna.Framework.Color color, int vertexOffset, VertexPositionColorTexture[] vertices)
		{
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			Rectangle destination = new Rectangle(x + offset.X, y + offset.Y, source.Width, source.Height);
			RenderTarget.AddTransformedQuad(ref transform, destination, source, color, vertexOffset, vertices, texture);
		}

		/// <summary>
		/// The caller's destination rectangle is used exactly as given, with no offset added.
		/// </summary>
		public void DrawColored(Texture2D texture, int item, int frame, Rectangle destination, ref Matrix transform, Color color, int vertexOffset, VertexPositionColorTexture[] vertices)
		{
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			RenderTarget.AddTransformedQuad(ref transform, destination, source, color, vertexOffset, vertices, texture);
		}

		internal void DrawTransformedAtProgress(Texture2D texture, int sprite, float progress, ref Matrix transform, int vertexOffset, VertexPositionColorTexture[] vertices)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Rectangle[] rectangles = spriteItem.Rectangles;
			Point[] offsets = spriteItem.Offsets;
			int frame = (int)(progress * (rectangles.Length - 1));
			Rectangle source = rectangles[frame];
			Point offset = offsets[frame];
			// The rectangle sits at the frame offset only. Any placement must come from transform.
			Rectangle destination = new Rectangle(offset.X, offset.Y, source.Width, source.Height);
			RenderTarget.AddTransformedQuad(ref transform, destination, source, Microsoft.Xna.Framework.Color.White, vertexOffset, vertices, texture);
		}

		/// <summary>
		/// First rejects points outside the frame's placed rectangle, whose edges count as inside.
		/// It then reads one bit from spriteMap.AlphaTest, which holds one bit per atlas texel, row
		/// by row across the sprite-map texture width, low bit first.
		/// </summary>
		public bool Contains(float pointX, float pointY, int sprite, int frame, int x, int y)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Point offset = spriteItem.Offsets[frame];
			int left = offset.X + x;
			if (left > pointX)
			{
				return false;
			}
			int top = offset.Y + y;
			if (top > pointY)
			{
				return false;
			}
			Rectangle source = spriteItem.Rectangles[frame];
			if (left + source.Width < pointX)
			{
				return false;
			}
			if (top + source.Height < pointY)
			{
				return false;
			}
			// Moves the point from screen space to atlas texel coordinates by removing the
			// placement and adding the source corner. The casts truncate toward zero.
			int texelX = (int)pointX - x - offset.X + source.Left;
			int texelY = (int)pointY - y - offset.Y + source.Top;
			// In a 256-wide atlas, texel (10, 2) gives bit index 522, which is byte 65, bit 2.
			int bitIndex = texelX + texelY * spriteMap.SpriteMap.Width;
			int byteIndex = bitIndex / 8;
			int bit = bitIndex % 8;
			byte mask = spriteMap.AlphaTest[byteIndex];
			bool opaque = (mask & 1 << bit) != 0;
			return opaque;
		}

		public void GetBounds(int sprite, int frame, int x, int y, out Rectangle bounds)
		{
			int item = itemIndices[sprite];
			SpriteItemResource spriteItem = spriteMap.SpriteItems[item];
			Point offset = spriteItem.Offsets[frame];
			int left = offset.X + x;
			int top = offset.Y + y;
			bounds = default(Rectangle);
			bounds.X = left;
			bounds.Y = top;
			Rectangle source = spriteItem.Rectangles[frame];
			bounds.Width = source.Width;
			bounds.Height = source.Height;
		}

		public void DrawText(RenderTarget target, SpriteMapResource fontMap, int font, string text, float x, float y, float layer)
		{
			SpriteFontResource fontItem = fontMap.FontItems[font];
			// Characters outside FirstCharacter..LastCharacter draw nothing and advance the pen 8
			// units.
			byte first = fontItem.FirstCharacter;
			byte last = fontItem.LastCharacter;
			for (int index = 0; index < text.Length; index++)
			{
				char character = text[index];
				if (character < first || character > last)
				{
					x += 8f;
				}
				else
				{
					int glyph = character - first;
					int spriteIndex = fontItem.FirstSpriteIndex + glyph;
					// Glyph sprites are item indices, starting at FirstSpriteIndex and always
					// drawn with frame 0. The pen stays a float while each draw position is
					// truncated.
					DrawTile(target, spriteIndex, 0, (int)x, (int)y, layer);
					// The advance is the font spacing plus half the character width. A width of 12
					// with spacing 1 advances 7.
					x += fontItem.Spacing + 0.5f * (float)fontItem.CharacterWidths[glyph];
				}
			}
		}

		internal void DrawTextCentered(RenderTarget target, SpriteMapResource fontMap, int font, string text, float x, float y, float layer)
		{
			SpriteFontResource fontItem = fontMap.FontItems[font];
			byte first = fontItem.FirstCharacter;
			byte last = fontItem.LastCharacter;
			// A first pass measures the total advance with the same rules as the drawing pass, so
			// the text can be centred.
			float width = 0f;
			for (int index = 0; index < text.Length; index++)
			{
				char character = text[index];
				if (character >= first && character <= last)
				{
					int glyph = character - first;
					width += fontItem.Spacing + 0.5f * (float)fontItem.CharacterWidths[glyph];
				}
				else
				{
					width += 8f;
				}
			}
			// For total width 40 and character height 16 at (100, 50), drawing starts at (80, 42).
			x -= width / 2f;
			y -= (float)fontItem.CharacterHeight / 2f;
			for (int index = 0; index < text.Length; index++)
			{
				char character = text[index];
				if (character < first || character > last)
				{
					x += 8f;
				}
				else
				{
					int glyph = character - first;
					int spriteIndex = fontItem.FirstSpriteIndex + glyph;
					DrawTile(target, spriteIndex, 0, (int)x, (int)y, layer);
					x += fontItem.Spacing + 0.5f * (float)fontItem.CharacterWidths[glyph];
				}
			}
		}
	}
}
