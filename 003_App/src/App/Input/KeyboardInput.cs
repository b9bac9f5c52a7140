namespace App.Input
{
	public sealed class KeyboardInput : IVisualTree
	{
		protected readonly KeyboardState2 state = new KeyboardState2();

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

		public KeyboardState2 GetCurrentVisual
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
