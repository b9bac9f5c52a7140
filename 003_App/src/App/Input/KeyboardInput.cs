/*
 * KeyboardInput exposes one fixed KeyboardState through IVisualTree; the event accessors, Attach
 * and Detach have empty bodies.
 */
using Microsoft.Xna.Framework.Input;

namespace App.Input
{
	public sealed class KeyboardInput : IVisualTree
	{
		/// <summary>
		/// Created once and returned as-is by GetCurrentVisual.
		/// </summary>
		protected readonly KeyboardState state = new KeyboardState();

		public KeyboardInput()
		{
		}

		public event VisualChangedHandler VisualChanged
		{
			add
			{
			}
			remove
			{
			}
		}

		public KeyboardState GetCurrentVisual
		{
			get { return state; }
		}

		public void Attach(KeyEventArgs args)
		{
		}

		public void Detach(KeyEventArgs args)
		{
		}
	}
}
