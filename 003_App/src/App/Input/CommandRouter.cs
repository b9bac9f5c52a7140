/*
 * Turns key press and release notifications from a KeyboardTracker into command dispatches for
 * single keys and for chords of up to four held keys. Once enabled, the tracker's Released event
 * drives HandleKeyPressed and its Changed event drives HandleKeyReleased; both update the ordered
 * list of held keys and rebuild the current combo from it. Bindings map a combo to a set of
 * command ids, and Dispatch hands each id to the CommandManager with a Mode and a fresh invocation
 * tick. Chords accepted on press are remembered, so their release can be dispatched when one of
 * their keys goes up.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Geometry;

namespace App.Input
{
    public sealed class CommandRouter
    {
        public InputKey PrimaryCommand;
        public InputKey SecondaryCommand;
        public InputKey TertiaryCommand;
        public InputKey QuaternaryCommand;

        private bool _isChordActive;
        private InputKey _lastPressedKey;
        private KeyCombo _currentCombo;
        private int _activeChordCount;
        private KeyboardTracker _inputSource;
        private CommandManager _commandResolver;
        private bool _isEnabled;
        private List<InputKey> _pressedKeys = new List<InputKey>();
        /// <summary>
        /// Chords whose press dispatch was handled, packed at indices 0 to _activeChordCount - 1;
        /// removal swaps the last entry into the freed slot, so order is not kept.
        /// </summary>
        private readonly KeyCombo[] _activeChords = new KeyCombo[3];
        private Dictionary<KeyCombo, ObjectSet<UniqueId2<Command>>> _bindings = new Dictionary<KeyCombo, ObjectSet<UniqueId2<Command>>>();
        private Tick _invocationId = Tick.Zero;

        public bool IsChordActive
        {
            get { return _isChordActive; }
        }

        public KeyCombo CurrentCombo
        {
            get { return _currentCombo; }
        }

        public KeyboardTracker InputSource
        {
            get { return _inputSource; }
            set
            {
                if (_isEnabled)
                {
                    Unsubscribe();
                }

                _inputSource = value;

                if (_isEnabled)
                {
                    Subscribe();
                }
            }
        }

        public CommandManager CommandResolver
        {
            get { return _commandResolver; }
            set { _commandResolver = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Assigning the current value again is ignored, so handlers are never attached twice;
            // InputSource must be assigned before enabling, because Subscribe reads it.
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;

                if (value)
                {
                    Subscribe();
                    return;
                }

                Unsubscribe();
            }
        }

        /// <summary>
        /// Fills _currentCombo from the held keys in press order: holding Ctrl then S gives First =
        /// Ctrl and Second = S, with the other slots left as Reset made them. With no keys, or more
        /// than four, the four public command fields are cleared to the default key and
        /// IsChordActive is false; otherwise IsChordActive follows the combo's IsUnique result.
        /// </summary>
        private void RebuildCombo()
        {
            _currentCombo.Reset();

            int count = _pressedKeys.Count;
            if (count == 0 || count > 4)
            {
                var none = default(InputKey);
                PrimaryCommand = none;
                SecondaryCommand = none;
                TertiaryCommand = none;
                QuaternaryCommand = none;
                _isChordActive = false;
                return;
            }

            int index = 0;
            foreach (var key in _pressedKeys)
            {
                _currentCombo[index++] = key;
            }

            PrimaryCommand = _currentCombo.First;
            SecondaryCommand = _currentCombo.Second;
            TertiaryCommand = _currentCombo.Third;
            QuaternaryCommand = _currentCombo.Fourth;
            _isChordActive = _currentCombo.IsUnique();
        }

        public void Bind(KeyCombo combo, UniqueId2<Command> binding)
        {
            ObjectSet<UniqueId2<Command>> comboBindings;
            if (!_bindings.TryGetValue(combo, out comboBindings))
            {
                comboBindings = new ObjectSet<UniqueId2<Command>>();
                _bindings[combo] = comboBindings;
            }

            comboBindings.Add(binding);
        }

        public void Unbind(KeyCombo combo, UniqueId2<Command> binding)
        {
            ObjectSet<UniqueId2<Command>> comboBindings;
            if (!_bindings.TryGetValue(combo, out comboBindings))
            {
                throw new System.ArgumentException("InputKeyCombo not present in command map");
            }

            if (!comboBindings.Contains(binding))
            {
                throw new System.ArgumentException("Command ID not present in command map");
            }

            comboBindings.Remove(binding);

            // Empty sets are dropped, so lookups treat a combo with no commands left as unbound.
            if (comboBindings.Count == 0)
            {
                _bindings.Remove(combo);
            }
        }

        private void Subscribe()
        {
            InputSource.Released += OnKeyPressed;
            InputSource.Changed += OnKeyReleased;
        }

        private void Unsubscribe()
        {
            InputSource.Released -= OnKeyPressed;
            InputSource.Changed -= OnKeyReleased;
        }

        /// <summary>
        /// Unbound combos return false without advancing the invocation tick; otherwise the
        /// resolver gets the whole binding set with one new tick.
        /// </summary>
        public bool TryResolveCommands(KeyCombo combo, Mode change, CommandEventArgs args, out IEnumerable<Command> commands)
        {
            ObjectSet<UniqueId2<Command>> comboBindings;
            if (!_bindings.TryGetValue(combo, out comboBindings))
            {
                commands = null;
                return false;
            }

            _invocationId = Tick.Increment(_invocationId);
            var invocation = new Geometry.InputEventArgs(change, args.GetContext(), _invocationId);
            return _commandResolver.TryGetCommands(comboBindings, invocation, out commands);
        }

        private bool Dispatch(KeyCombo combo, Mode change, CommandEventArgs args)
        {
            ObjectSet<UniqueId2<Command>> comboBindings;
            if (!_bindings.TryGetValue(combo, out comboBindings))
            {
                return false;
            }

            // The |= operator does not short-circuit, so every binding of the combo is dispatched
            // even after one reports it handled.
            bool handled = false;
            foreach (var binding in comboBindings)
            {
                _invocationId = Tick.Increment(_invocationId);
                var invocation = new Geometry.InputEventArgs(change, args.GetContext(), _invocationId);
                handled |= _commandResolver.DispatchInput(binding, invocation);
            }

            return handled;
        }

        private void OnKeyPressed(object sender, InputEventArgs e)
        {
            HandleKeyPressed(e.GetCommandArgs());
        }

        private void HandleKeyPressed(CommandEventArgs args)
        {
            InputKey key = args.GetKey();
            // A press of a key that is already held is ignored, so each key is added and
            // dispatched once until it is released.
            if (_pressedKeys.Contains(key))
            {
                return;
            }

            _pressedKeys.Add(key);
            _lastPressedKey = key;
            RebuildCombo();

            // The single key is dispatched first with Mode.Off, whether or not it also completes a
            // chord.
            Dispatch(key, Mode.Off, args);

            if (!_currentCombo.Second.IsSet())
            {
                return;
            }

            Guard.Assert(_activeChordCount < 3);

            // The chord is remembered only when a handler accepted it, so only accepted chords get
            // a release dispatch later.
            if (!Dispatch(_currentCombo, Mode.Off, args))
            {
                return;
            }

            _activeChords[_activeChordCount] = _currentCombo;
            _activeChordCount++;
        }

        private void OnKeyReleased(object sender, InputEventArgs e)
        {
            HandleKeyReleased(e.GetCommandArgs());
        }

        private void HandleKeyReleased(CommandEventArgs args)
        {
            InputKey key = args.GetKey();
            if (!_pressedKeys.Contains(key))
            {
                return;
            }

            _pressedKeys.Remove(key);

            // When the most recently pressed key goes up while the combo is unique, the chord gets
            // a Mode.Backward dispatch, falling back to the key alone if no chord handler took it.
            if (key.Matches(_lastPressedKey) && _currentCombo.IsUnique())
            {
                if (!Dispatch(_currentCombo, Mode.Backward, args))
                {
                    Dispatch(key, Mode.Backward, args);
                }
            }

            Dispatch(key, Mode.Forward, args);

            // _currentCombo still reflects the keys held before this release, because RebuildCombo
            // runs only at the end.
            if (_currentCombo.CountFilled > 1 && _activeChordCount > 0)
            {
                // The loop runs downward, so the entry swapped in from the end has already been
                // visited.
                for (int index = _activeChordCount - 1; index >= 0; index--)
                {
                    if (_activeChords[index].Overlaps(key))
                    {
                        Dispatch(_activeChords[index], Mode.Forward, args);
                        _activeChords[index].Reset();
                        _activeChordCount--;
                        _activeChords[index] = _activeChords[_activeChordCount];
                    }
                }
            }

            RebuildCombo();
        }

        public void ReleaseAll()
        {
            // The key list is copied first because each HandleKeyReleased removes its key from
            // _pressedKeys; every synthetic release carries the tracker's current cursor position.
            Vector2 position = _inputSource.CursorPosition;
            InputKey[] keys = _pressedKeys.ToArray();
            foreach (InputKey key in keys)
            {
                HandleKeyReleased(new CommandEventArgs(key, position));
            }
        }
    }
}
