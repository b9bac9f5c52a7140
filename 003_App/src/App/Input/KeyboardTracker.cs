/*
 * Compares each frame's keyboard against the stored state of all 256 key codes and turns each
 * change into an event that carries the key and the cursor. The three events use lock-free
 * accessors built on compare-and-exchange loops. The constructor also registers OnKeyEvent with an
 * event bus that only this instance owns.
 */
namespace App.Input
{
    public sealed class KeyboardTracker
    {
        private PressedHandler pressedHandler = null;
        private DataEventHandler releasedHandler = null;
        private DataEventHandler changedHandler = null;
        private System.EventHandler eventHandler = null;
        /// <summary>
        /// Holds the cursor from the most recent Update, which CursorPosition returns; it is the
        /// zero vector before the first Update.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 cursorPosition;
        private EventBus eventBus = new EventBus();
        /// <summary>
        /// One flag per key code from 0 to 255, all false at first, so any key already held at the
        /// first Update counts as a transition.
        /// </summary>
        private bool[] keyStates = new bool[256];
        public KeyboardTracker()
        {
            eventBus.Subscribe("Input",new InputCallback(OnKeyEvent),null,5,Priority.High);
        }
        public event PressedHandler Pressed
        {
            add
            {
                // Lock-free add: read the current list, build a combined copy, and publish it only
                // if the field still holds what was read. If another thread swapped it in between,
                // CompareExchange returns that newer list and the loop retries with it.
                PressedHandler previous;
                PressedHandler current = pressedHandler;
                do
                {
                    previous = current;
                    PressedHandler combined = (PressedHandler)System.Delegate.Combine(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<PressedHandler>(ref pressedHandler,combined,previous);
                } while (current != previous);
            }
            remove
            {
                PressedHandler previous;
                PressedHandler current = pressedHandler;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last matching entry. If value is not subscribed,
                    // it returns the list unchanged, and the exchange writes back the same list.
                    PressedHandler combined = (PressedHandler)System.Delegate.Remove(previous,value);
                    current = System.Threading.Interlocked.CompareExchange<PressedHandler>(ref pressedHandler,combined,previous);
                } while (current != previous);
            }
        }
        /// <summary>
        /// Same retry pattern as Pressed, applied to the released field.
        /// </summary>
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
        /// <summary>
        /// Same retry pattern, applied to the changed field.
        /// </summary>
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
        /// <summary>
        /// Takes the frame's keyboard and cursor: a key that went down raises Released, a key that came up raises Changed
        /// (the command router reads them as press and release), each with the key and the cursor position.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.Input.KeyboardState keyboard,Microsoft.Xna.Framework.Vector2 cursor)
        {
            cursorPosition = cursor;
            // Every frame checks all 256 codes, whether or not any key changed.
            for (int key = 0; key < keyStates.Length; key++)
            {
                bool down = keyboard.IsKeyDown((Microsoft.Xna.Framework.Input.Keys)key);
                // Only transitions raise events. For example, if key 65 goes down, it fires once;
                // while it stays held it is skipped; when it is let go, it fires Changed once.
                if (down == keyStates[key])
                    continue;
                // The state is stored before the handler runs. If a handler throws, this key will
                // not be reported again, and the codes after it wait until the next Update.
                keyStates[key] = down;
                // The field is copied to a local once, so a concurrent unsubscribe between the
                // null check and the call cannot turn it null.
                DataEventHandler handler = down ? releasedHandler : changedHandler;
                if (handler != null)
                    handler(this,new InputEventArgs(new CommandEventArgs((InputKey)(Microsoft.Xna.Framework.Input.Keys)key,cursor)));
            }
        }
        public Microsoft.Xna.Framework.Vector2 CursorPosition
        {
            get { return cursorPosition; }
        }
    }
}
