namespace App.Input
{
    public delegate void DataEventHandler(
        object sender,
        InputEventArgs e);

    public delegate void VisualChangedHandler(
        IVisualTree item,
        VisualNode currentVisual,
        VisualNode previousVisual,
        bool expired);

    public interface IVisualTree
    {
        event VisualChangedHandler VisualChanged;

        VisualNode GetCurrentVisual { get; }

        void Attach(SceneNode2 node);

        void Detach(SceneNode2 node);
    }
}
