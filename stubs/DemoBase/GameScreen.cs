// Stand-in for GameScreen and ScreenState of the Farseer Physics samples' screen system
// (FarseerPhysics.DemoBaseXNA.ScreenSystem), written from the game's calls.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.DemoBaseXNA.ScreenSystem
{
	public enum ScreenState
	{
		TransitionOn,
		Active,
		TransitionOff,
		Hidden
	}

	/// <summary>
	/// One layer of the screen stack. The manager updates it every frame and draws it unless hidden;
	/// only the topmost active screen gets HandleInput.
	/// </summary>
	public abstract class GameScreen
	{
		private bool otherScreenHasFocus;
		internal bool IsExiting;

		protected GameScreen()
		{
			ScreenState = ScreenState.TransitionOn;
			TransitionPosition = 1f;
		}

		public ScreenManager ScreenManager { get; internal set; }

		public bool IsPopup { get; protected set; }

		public TimeSpan TransitionOnTime { get; protected set; }

		public TimeSpan TransitionOffTime { get; protected set; }

		/// <summary>0 when fully on, 1 when fully off.</summary>
		public float TransitionPosition { get; protected set; }

		public float TransitionAlpha
		{
			get { return 1f - TransitionPosition; }
		}

		public ScreenState ScreenState { get; protected set; }

		public bool IsActive
		{
			get
			{
				return !otherScreenHasFocus && (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
			}
		}

		public virtual void LoadContent()
		{
		}

		public virtual void HandleInput(InputHelper input)
		{
		}

		public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			this.otherScreenHasFocus = otherScreenHasFocus;
			if (IsExiting)
			{
				ScreenState = ScreenState.TransitionOff;
				if (!UpdateTransition(gameTime, TransitionOffTime, 1))
				{
					ScreenManager.RemoveScreen(this);
				}
			}
			else if (coveredByOtherScreen)
			{
				ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
			}
			else
			{
				ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
			}
		}

		// Moves TransitionPosition toward 0 (direction -1) or 1 (direction 1); false once it got there.
		private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
		{
			float delta = time == TimeSpan.Zero ? 1f : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
			TransitionPosition = MathHelper.Clamp(TransitionPosition + delta * direction, 0f, 1f);
			return direction < 0 ? TransitionPosition > 0f : TransitionPosition < 1f;
		}

		public virtual void Draw(GameTime gameTime)
		{
		}

		/// <summary>Leaves through the off transition; with no transition time the screen goes at once.</summary>
		public void ExitScreen()
		{
			if (TransitionOffTime == TimeSpan.Zero)
			{
				ScreenManager.RemoveScreen(this);
			}
			else
			{
				IsExiting = true;
			}
		}
	}
}
