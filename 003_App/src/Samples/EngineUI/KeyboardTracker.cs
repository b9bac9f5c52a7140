namespace App.Input
{
    public sealed class KeyboardTracker
    {
        private ChangedHandler2 pressedHandler = null;
        private DataEventHandler releasedHandler = null;
        private DataEventHandler changedHandler = null;
        private System.EventHandler eventHandler = null;
        private Microsoft.Xna.Framework.Vector2 cursorPosition;
        private EventBus eventBus = new EventBus();
        private bool[] keyStates = new bool[256];
        public KeyboardTracker()
        {
            eventBus.Subscribe("Input",new InputCallback(OnKeyEvent),null,5,Priority.High);
        }
        public event ChangedHandler2 Pressed
        {
            add
            {
                ChangedHandler2 previous;
                ChangedHandler2 current = pressedHandler;
                do
                {
                    previous = current;
                    ChangedHandler2 combined = (ChangedHandler2)System.Delegate.Combine(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<ChangedHandler2>(ref pressedHandler,combined,previous);
                } while (current != previous);
            }
            remove
            {
                ChangedHandler2 previous;
                ChangedHandler2 current = pressedHandler;
                do
                {
                    previous = current;
                    ChangedHandler2 combined = (ChangedHandler2)System.Delegate.Remove(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<ChangedHandler2>(ref pressedHandler,combined,previous);
                } while (current != previous);
            }
        }
        public event DataEventHandler Released
        {
            add
            {
                DataEventHandler previous;
                DataEventHandler current = releasedHandler;
                do
                {
                    previous = current;
                    DataEventHandler combined = (DataEventHandler)System.Delegate.Combine(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<DataEventHandler>(ref releasedHandler,combined,previous);
                } while (current != previous);
            }
            remove
            {
                DataEventHandler previous;
                DataEventHandler current = releasedHandler;
                DataEventHandler combined;
                do
                {
                    previous = current;
                    combined = (DataEventHandler)System.Delegate.Remove(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<DataEventHandler>(ref releasedHandler,combined,previous);
                } while (current != previous);
            }
        }
        public event DataEventHandler Changed
        {
            add
            {
                DataEventHandler previous;
                DataEventHandler current = changedHandler;
                do
                {
                    previous = current;
                    DataEventHandler combined = (DataEventHandler)System.Delegate.Combine(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<DataEventHandler>(ref changedHandler,combined,previous);
                } while (current != previous);
            }
            remove
            {
                DataEventHandler previous;
                DataEventHandler current = changedHandler;
                DataEventHandler combined;
                do
                {
                    previous = current;
                    combined = (DataEventHandler)System.Delegate.Remove(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<DataEventHandler>(ref changedHandler,combined,previous);
                } while (current != previous);
            }
        }
        public void OnKeyEvent(KeyEventArgs args)
        {
        }
        public Microsoft.Xna.Framework.Vector2 CursorPosition
        {
            get { return cursorPosition; }
        }
    }
}
