/*
 * Tracks a sprite's movement between successive positions and exposes its state flags through
 * paired get_/set_ methods. Most flags are plain fields on the animator. Loaded, Waiting,
 * Finished, FrameCount and Origin instead read or write state held by the SceneViewBase passed to
 * the constructor, so they reflect that view rather than this object. MoveTo is the only method
 * that changes the position fields. Each call shifts the current position into the previous one
 * and derives a step count and a per-step fraction from the gap between them.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Geometry;

namespace App.Input
{
    public sealed class SpriteAnimator
    {
        /// <summary>
        /// Supplies the render context, engine and started/running state that several accessors
        /// forward to; it is set once in the constructor and never replaced here.
        /// </summary>
        SceneViewBase view;
        bool dirty;
        bool locked;

        public bool               IsInteractive;
        public bool               IsPaused;

        public SpriteAnimator(SceneViewBase e)
        {
            view = e;
        }

        public bool IsEnabled = true;
        public bool get_IsEnabled() { return IsEnabled; }
        public void set_IsEnabled(bool e) { IsEnabled = e; }
        bool isActive = true;
        public bool get_IsActive() { return isActive; }
        public void set_IsActive(bool e) { isActive = e; }
        public bool get_Dirty() { return dirty; }
        public void set_Dirty(bool e) { dirty = e; }
        public bool get_Locked() { return locked; }
        public void set_Locked(bool e) { locked = e; }
        public bool get_Interactive() { return IsInteractive; }
        public void set_Interactive(bool e) { IsInteractive = e; }
        public bool get_Paused() { return IsPaused; }
        public void set_Paused(bool e) { IsPaused = e; }
        public bool get_Loaded() { return view.GetRenderContext().IsStarted; }
        public void set_Loaded(bool e) { view.GetRenderContext().IsStarted = e; }

        public bool get_Waiting() { return view.IsRunning(); }
        public bool get_Finished() { return view.GetStarted(); }
        public void set_Finished(bool e) { view.SetStarted(e); }

        public int RenderInterval = 14;   //14ms per frame(= mathematically 70 frames per second)
        public int get_RenderInterval() { return RenderInterval; }
        public void set_RenderInterval(int e)
        {
            // Zero is accepted and only negative intervals are rejected; when the setter throws,
            // the previous interval stays in place.
            if (e < 0) throw new ArgumentException("RenderInterval must be >= 0 milliseconds.");
            RenderInterval = e;
        }

        public int get_FrameCount() { return view.GetEngine().Count(); }

        Tick previousPosition;
        Tick currentPosition;
        uint stepCount;
        float stepRate;
        Tick targetPosition;
        public Tick get_Origin() { return view.GetRenderState(); }
        public Tick get_PreviousPosition() { return previousPosition; }
        public Tick get_CurrentPosition() { return currentPosition; }
        public uint get_StepCount() { return stepCount; }
        public float get_StepRate() { return stepRate; }
        public Tick get_TargetPosition() { return targetPosition; }

        bool animating;
        public bool get_Animating() { return animating; }
        public void set_Animating(bool e) { animating = e; }
        bool tracking = true;
        public bool get_Tracking() { return tracking; }
        public void set_Tracking(bool e) { tracking = e; }

        bool looping = false;
        public bool get_Looping() { return looping; }
        public void set_Looping(bool e) { looping = e; }

        bool reversed;
        public bool get_Reversed() { return reversed; }
        public void set_Reversed(bool e) { reversed = e; }

        bool smoothed;
        public bool get_Smoothed() { return smoothed; }
        public void set_Smoothed(bool e) { smoothed = e; }

        bool clipped;
        public bool get_Clipped() { return clipped; }
        public void set_Clipped(bool e) { clipped = e; }

        bool flipped;
        public bool get_Flipped() { return flipped; }
        public void set_Flipped(bool e) { flipped = e; }

        public void MoveTo(Tick e, Tick f)
        {
            targetPosition = f;
            // Tick.Zero in previousPosition marks that no position has been recorded yet; if the
            // first position passed is itself Tick.Zero, the next call takes this branch again.
            if (Tick.IsEqual(previousPosition, Tick.Zero))
            {
                //Must wait for 2 frames having fps to count.
                previousPosition = currentPosition = e;
                stepCount = 1;
                stepRate = 1f;
            }
            else //shift back one time.
            {
                previousPosition = currentPosition;
                currentPosition = e;
                // The step count is the gap between the two latest positions converted through
                // TickInterval.ToInt64; for a gap that converts to 14, stepCount is 14 and
                // stepRate is 1/14, about 0.071.
                stepCount = (uint) TickInterval.ToInt64(Tick.Subtract(currentPosition, previousPosition));
                // Math.Max keeps a zero gap from dividing by zero: stepCount stays 0 but stepRate
                // becomes 1.
                stepRate = 1f / Math.Max(stepCount, 1u);
            }
        }
    }
}
