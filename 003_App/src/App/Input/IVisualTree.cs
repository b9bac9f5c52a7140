namespace App.Input
{
    public delegate void DataEventHandler(
        object sender,
        InputEventArgs e);

    public delegate void VisualChangedHandler(
        IVisualTree item,
        KeyboardState2 currentVisual,
        KeyboardState2 previousVisual,
        bool expired);

    public interface IVisualTree
    {
        event VisualChangedHandler VisualChanged;

        KeyboardState2 GetCurrentVisual { get; }

        void Attach(KeyEventArgs node);

        void Detach(KeyEventArgs node);
    }
}
