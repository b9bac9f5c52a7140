/*
 * Turns gamepad state into ten guitar fret states and forwards them to an ISequence. Each
 * ProcessInput call updates the upper frets (a button combined with the left stick button) before
 * the lower frets (the same button alone), and the press and release handlers seek the sequence to
 * the highest held fret. The D-pad pushes or pops held frets, and the right stick sets a 0..1 grid
 * position. TryAdvance ends each frame and sets the flag that gates fret handling. SetNoteSink
 * must be called before the first ProcessInput.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Input
{
    sealed class GuitarInputComponent : InputHandler
    {
        /// <summary>
        /// Receives every sequence call; it is set only through SetNoteSink and used without a null
        /// check.
        /// </summary>
        private ISequence mainButtons;
        /// <summary>
        /// Out result of the last TryAdvance; it is false until the first frame completes, so fret
        /// handlers do nothing before then.
        /// </summary>
        private bool populated;
        /// <summary>
        /// Kept between frames and rewritten only when the right stick's X axis moves.
        /// </summary>
        private float probGridX;
        private float probGridY;
        /// <summary>
        /// Indices 0-4 are lower frets and 5-9 are their upper counterparts (index plus five);
        /// sequence positions are index plus one, leaving 0 for no fret.
        /// </summary>
        private bool[] fretHeld = new bool[10];
        public GuitarInputComponent() { }
        internal void SetNoteSink(ISequence e)
        {
            mainButtons = e;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void addOutput(string e)
        {
        }
        /// <summary>
        /// Returns true only while D-pad down or up is held; otherwise it calls Remove(0) and the
        /// caller stops.
        /// </summary>
        private bool checkReturnToGameButtons(ref InputSnapshot e)
        {
            if (e.GamePad.IsButtonDown(Buttons.DPadDown) || e.GamePad.IsButtonDown(Buttons.DPadUp))
                return true;
            mainButtons.Remove(0);
            return false;
        }
        private void OnFretPressed(ref InputSnapshot e, int f)
        {
            if (!populated)
                return;
            if (!checkReturnToGameButtons(ref e))
                return;
            // A higher held fret takes priority, so pressing a lower fret leaves the sequence
            // where it is.
            for (int probIndex = f + 1; probIndex < 10; probIndex++)
                if (fretHeld[probIndex])
                    return;
            mainButtons.Seek(f + 1);
        }
        private void OnFretReleased(ref InputSnapshot e, int f)
        {
            if (!populated)
                return;
            if (!checkReturnToGameButtons(ref e))
                return;
            for (int probIndex = f + 1; probIndex < 10; probIndex++)
                if (fretHeld[probIndex])
                    return;
            int probIndex2;
            // Falls back to the highest held fret below the released one; if there is none, the
            // loop ends at -1 and Seek(0) is called. Example: releasing fret 4 with frets 1 and 2
            // held seeks 3.
            for (probIndex2 = f - 1; probIndex2 >= 0; probIndex2--)
                if (fretHeld[probIndex2])
                    break;
            mainButtons.Seek(probIndex2 + 1);
        }
        private bool UpdateUpperFret(ref InputSnapshot e, Buttons f, Buttons g, int h, string i)
        {
            GamePadState j = e.GamePad;
            if (!fretHeld[h])
            {
                // Needs both buttons down with at least one of them newly pressed, so the two
                // buttons can be pressed in either order.
                if ((j.IsButtonDown(f) && e.IsPressed(g)) || (j.IsButtonDown(g) && e.IsPressed(f)))
                {
                    fretHeld[h] = true;
                    OnFretPressed(ref e, h);
                    return true;
                }
            }
            else if (!j.IsButtonDown(f) || !j.IsButtonDown(g))
            {
                fretHeld[h] = false;
                OnFretReleased(ref e, h);
                return true;
            }
            return false;
        }
        private bool UpdateLowerFret(ref InputSnapshot e, Buttons f, Buttons g, int h, string i)
        {
            GamePadState j = e.GamePad;
            if (!fretHeld[h])
            {
                // A lower fret cannot start while its upper counterpart is held, because both use
                // the same button.
                if (fretHeld[h + 5])
                    return false;
                if (!e.IsPressed(f))
                    return false;
                fretHeld[h] = true;
                OnFretPressed(ref e, h);
                return true;
            }
            if (j.IsButtonDown(f))
                return false;
            fretHeld[h] = false;
            OnFretReleased(ref e, h);
            return true;
        }
        public override void ProcessInput(GameTime e, ref InputSnapshot f)
        {
            base.ProcessInput(e, ref f);
            GamePadState g = f.GamePad;
            GamePadState h = f.PreviousGamePad;
            // Upper frets must update first so that UpdateLowerFret sees this frame's upper
            // states.
            UpdateUpperFret(ref f, Buttons.A, Buttons.LeftStick, 5, "Upper Green A");
            bool q = UpdateUpperFret(ref f, Buttons.B, Buttons.LeftStick, 6, "Upper Red B");
            UpdateUpperFret(ref f, Buttons.Y, Buttons.LeftStick, 7, "Upper Yellow Y");
            bool r = UpdateUpperFret(ref f, Buttons.X, Buttons.LeftStick, 8, "Upper Blue X");
            bool s = UpdateUpperFret(ref f, Buttons.LeftShoulder, Buttons.LeftStick, 9, "Upper Orange");
            bool t = UpdateLowerFret(ref f, Buttons.A, Buttons.LeftStick, 0, "Lower Green A");
            UpdateLowerFret(ref f, Buttons.B, Buttons.LeftStick, 1, "Lower Red B");
            UpdateLowerFret(ref f, Buttons.Y, Buttons.LeftStick, 2, "Lower Yellow Y");
            UpdateLowerFret(ref f, Buttons.X, Buttons.LeftStick, 3, "Lower Blue X");
            UpdateLowerFret(ref f, Buttons.LeftShoulder, Buttons.LeftStick, 4, "Lower Orange");
            int i;
            bool j = false;
            if (f.IsPressed(Buttons.DPadDown))
            {
                // Walks from the highest fret down, pushing index plus one for each held fret;
                // with frets 2 and 7 held it pushes 8, then 3.
                for (i = 10; i > 0;)
                {
                    --i;
                    if (!fretHeld[i])
                        continue;
                    mainButtons.Push(i + 1);
                    j = true;
                    break;
                }
                if (!j)
                    mainButtons.Push(0);
                else
                    while (i > 0)
                    {
                        --i;
                        if (fretHeld[i])
                            mainButtons.Push(i + 1);
                    }
            }
            if (f.IsPressed(Buttons.DPadUp))
            {
                for (i = 10; i > 0;)
                {
                    --i;
                    if (!fretHeld[i])
                        continue;
                    j = true;
                    mainButtons.Pop(i + 1);
                    break;
                }
                if (!j)
                    mainButtons.Pop(0);
                else
                    while (i > 0)
                    {
                        --i;
                        if (fretHeld[i])
                            mainButtons.Pop(i + 1);
                    }
            }
            GamePadThumbSticks k = g.ThumbSticks;
            float x = k.Right.X;
            Vector2 y = h.ThumbSticks.Right;
            if (x != y.X)
                probGridX = (g.ThumbSticks.Right.X + 1f) * 0.5f;
            float ab = g.ThumbSticks.Right.Y;
            Vector2 ad = h.ThumbSticks.Right;
            if (ab != ad.Y)
                probGridY = (g.ThumbSticks.Right.Y + 1f) * 0.5f;
            // Fires on every frame while all four face buttons stay held.
            if (g.IsButtonDown(Buttons.A) && g.IsButtonDown(Buttons.B) && g.IsButtonDown(Buttons.X) && g.IsButtonDown(Buttons.Y))
                mainButtons.Remove(0);
            mainButtons.TryAdvance(probGridX, probGridY, out populated);
        }
    }
}
