/*
 * Read-only input data: Action picks which handler chain TriggerCommand.HandleInput runs, and
 * Position and Source reach that chain's handlers unchanged.
 */
using Microsoft.Xna.Framework;

namespace Geometry {
    public sealed class InputEventArgs {
        public readonly Mode Action;
        public readonly Vector2 Position;
        public readonly Tick Source;

        public InputEventArgs(Mode action, Vector2 position, Tick source) { Action = action; Position = position; Source = source; }
    }
}
