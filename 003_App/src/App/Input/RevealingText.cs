/*
 * Draws a string glyph by glyph from a sprite font, either whole or as a window of WrapWidth
 * characters that starts at VisibleCount. SetText resets the reveal state and, with AutoWrap,
 * inserts line breaks; AdvanceReveal, called once per frame, moves the window forward; DrawText
 * reads both and emits one quad per glyph. When Scale is set, each line is shifted left by its
 * measured width.
 */
using System.Text;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Input
{
	public class RevealingText
	{
		const int TextLengthPerSecond = 100;
		const long NanoSecondsPerText = 10000;
		public ISpriteBatch Batch;
		public int Layer;
		int mFontId;
		string mText;
		public Vector2 Position;
		public Color Tint;
		public SortOrder Scale;
		
		public bool Visible;
		public byte WrapWidth;
		public bool IsComplete;
		public bool AutoWrap;
		public int VisibleCount;
		public long StepTicks;
		public long StartDelay;
		public bool CountUp;
		public bool RestartPending;
		public long ElapsedTicks;
		int lineCount;
		public int LineSpacing;
		long lastDrawLine = -1;
		public int SpaceWidth = 8;
		VertexPositionColorTexture[] Vertexs = new VertexPositionColorTexture[4];

		public RevealingText(ISpriteBatch batch, int layer, int fontId, Color color, byte wrapWidth,
			long stepTicks, long startDelay)
		{
			this.Layer = layer;
			this.mFontId = fontId;
			this.Batch = batch;
			this.Tint = color;
			this.WrapWidth = wrapWidth;
			this.StepTicks = stepTicks;
			this.StartDelay = startDelay;
			this.mText = string.Empty;
			this.Visible = true;
		}

		public int GetLineCount()
		{
			return lineCount;
		}

		public string GetText()
		{
			return mText;
		}

		public void SetText(string value)
		{
			mText = value;
			VisibleCount = 0;
			ElapsedTicks = 0;
			lastDrawLine = -1;
			if (AutoWrap) TextReturn();
		}

		/// <summary>
		/// 对mText进行换行
		/// 这个算法只能处理单词较短的，无法按单词智能换行
		/// </summary>
		void TextReturn()
		{
			// start marks the first character not yet copied to sb, and sameLineCharNum counts
			// characters on the current output line. With WrapWidth 5 and "ab cdef", the space
			// flushes "ab", the sixth character e overflows, so "\n" and "cde" are written with
			// the space dropped, then "f" follows, giving "ab\ncdef".
			int start = 0;
			int sameLineCharNum = 0;
			char[] mTextChars = mText.ToCharArray();

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < mTextChars.Length; i++)
			{
				char c = mTextChars[i];
				if (c == '\n')
				{
					sb.Append(mTextChars, start, i - start + 1);
					start = i + 1;
					sameLineCharNum = 0;
					continue;
				}
				if (c == ' ')
				{
					sb.Append(mTextChars, start, i - start);
					start = i;
					sameLineCharNum++;
				}
				else
				{
					sameLineCharNum++;
					if (sameLineCharNum > WrapWidth)
					{
						if (start > 0)
						{
							sb.Append('\n');
							if (mTextChars[start] == ' ') start++;
							sb.Append(mTextChars, start, i - start + 1);
							sameLineCharNum = i - start + 1;
							start = i + 1;
						}
						else
						{
							// Nothing has been flushed yet, so the overflowing run is copied
							// unbroken and the count restarts.
							sb.Append(mTextChars, start, i - start + 1);
							start = i + 1;
							sameLineCharNum = 0;
						}
					}
				}
			}
			if (start < mTextChars.Length) sb.Append(mTextChars, start, mTextChars.Length - start);
			mText = sb.ToString();
		}

		internal void AdvanceReveal()
		{
			// There is no scrolling when stepping is off, the text is null, the window is zero,
			// AutoWrap is on, or the whole text fits in the window.
			if (StepTicks == 0) return;
			if (mText == null || WrapWidth == 0) return;
			if (AutoWrap) return;
			if (mText.Length <= WrapWidth) return;
			// Each call counts as one 1/60 s frame, and dividing by 10000 turns TimeSpan ticks
			// into milliseconds. The first call gives 166666 ticks, so now is 16; StartDelay and
			// StepTicks are measured in these units.
			ElapsedTicks += System.TimeSpan.TicksPerSecond / 60;
			long now = ElapsedTicks / NanoSecondsPerText;
			if (now == lastDrawLine) return;
			lastDrawLine = now;
			if (now < StartDelay) return;//before draw
			now -= StartDelay;
			// After the delay, VisibleCount reaches 1 at once, 2 at StepTicks, 3 at twice
			// StepTicks, and so on.
			if (now < StepTicks * VisibleCount) return;
			// Without CountUp the window stops once its end reaches the last character, so only
			// RestartPending sends it back to the start.
			if (CountUp)
				VisibleCount++;
			else
				if (VisibleCount + WrapWidth < mText.Length)
					VisibleCount++;
			if (RestartPending || VisibleCount >= mText.Length)
			{
				RestartPending = false;
				VisibleCount = 0;
				lastDrawLine = 0;
				ElapsedTicks = 0;
			}
		}

		internal void DrawText(float z)
		{
			#region abort

			if (mText == null)
				return;

			if (Visible == false)
				return;

			if (mText.Length == 0)
				return;

			#endregion

			//Set the starting position
			float x = Position.X;
			float y = Position.Y;

			SpriteMapRenderer s = Batch.CurrentTransform;
			SpriteFontResource font = s.get_MapResource().FontItems[mFontId];
			byte charFirst = font.FirstCharacter;
			byte charLast = font.LastCharacter;

			int chStart;
			int chLength;
			// Otherwise at most WrapWidth characters are drawn from VisibleCount, and fewer near
			// the end: length 12, WrapWidth 5 and VisibleCount 9 draw characters 9 to 11.
			if (AutoWrap || WrapWidth == 0)
			{
				chStart = 0;
				chLength = mText.Length;
			}
			else
			{
				chLength = WrapWidth;
				if ((VisibleCount + WrapWidth) <= mText.Length)
					chLength = WrapWidth;
				else
					chLength = mText.Length - VisibleCount;
				if (chLength <= 0) return;
				chStart = VisibleCount;
			}
			int chEnd = chStart + chLength;
			// Recounted on every draw, so GetLineCount reflects the last drawn window.
			lineCount = 1;
			if (Scale != default(SortOrder))
			{
				float charWidth = 1f;
				// Descending shifts each line left by half its width, centring it on Position.X;
				// any other non-default value shifts it by the full width, so the line ends there.
				if (Scale == SortOrder.Descending)
					charWidth = 0.5f;
				bool isCalCharsWidth = true;
				for (int i = chStart; i < chEnd; i++)
				{
					char currentChar = mText[i];
					// Characters outside the font range, and space or control characters, draw
					// nothing: a newline starts a new line and the others advance SpaceWidth.
					if (currentChar < charFirst || currentChar > charLast || currentChar <= ' ')
					{
						if (currentChar == '\n')
						{
							x = Position.X;
							y += LineSpacing;
							isCalCharsWidth = true;
							lineCount++;
						}
						else
							x += SpaceWidth;
						continue;
					}
					float cachingCharsWidth;
					if (isCalCharsWidth)
					{
						cachingCharsWidth = 0;
						// Measures from the first glyph to the next newline or the window end,
						// with the same advances used when drawing: three glyphs of width 8 with
						// Spacing 1 give 27, shifted by 27 or 13.5.
						for (int j = i; j < chEnd; j++)
						{
							char cachingChar = mText[j];
							if (cachingChar >= charFirst && cachingChar <= charLast && cachingChar > ' ')
							{
								cachingCharsWidth += font.Spacing + font.CharacterWidths[cachingChar - charFirst];
								continue;
							}
							if (cachingChar == '\n')
								break;
							cachingCharsWidth += SpaceWidth;
						}
						x -= cachingCharsWidth * charWidth;
						isCalCharsWidth = false;
					}
					int index = currentChar - charFirst;
					int num3 = font.FirstSpriteIndex + index;
					Batch.DrawQuads(Layer, num3, 0, (int)x, (int)y, z, Tint, 0, Vertexs);
					// Vertexs is overwritten by the next glyph, so each quad is flushed before
					// moving on.
					Batch.Flush(Vertexs);
					x += font.Spacing + font.CharacterWidths[index];
				}
			}
			else
			{
				#region draw

				for (int i = chStart; i < chEnd; i++)
				{
					char currentChar = mText[i];
					if (currentChar < charFirst || currentChar > charLast || currentChar <= ' ')
					{
						if (currentChar == '\n')
						{
							x = Position.X;
							y += LineSpacing;
							lineCount++;
						}
						else
							x += SpaceWidth;
						continue;
					}

					int index = currentChar - charFirst;
					int num3 = font.FirstSpriteIndex + index;
					Batch.DrawQuads(Layer, num3, 0, (int)x, (int)y, z, Tint, 0, Vertexs);
					Batch.Flush(Vertexs);
					x += font.Spacing + font.CharacterWidths[index];
				}

				#endregion
			}
		}
	}
}
