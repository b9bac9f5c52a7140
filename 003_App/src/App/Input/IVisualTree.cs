/*
 * Defines a tree that raises VisualChanged with the current and previous KeyboardState and an
 * expired flag, and lets KeyEventArgs nodes be attached and detached.
 */
using Microsoft.Xna.Framework.Input;

namespace App.Input
{
    public delegate void DataEventHandler(
        object sender,
        InputEventArgs e);

    /// <summary>
    /// Handlers receive both keyboard snapshots, so they can compare them to find keys that changed
    /// between the two.
    /// </summary>
    public delegate void VisualChangedHandler(
        IVisualTree item,
        KeyboardState currentVisual,
        KeyboardState previousVisual,
        bool expired);

    public interface IVisualTree
    {
        event VisualChangedHandler VisualChanged;

        KeyboardState GetCurrentVisual { get; }

        void Attach(KeyEventArgs node);

        void Detach(KeyEventArgs node);
    }
}
