namespace App.Input
{
    /// <summary>
    /// The visual of an input item (<see cref="IVisualTree"/>); markers of a <see cref="MarkerRegistry"/>.
    /// </summary>
    public sealed class KeyboardState2
    {
    }
}
