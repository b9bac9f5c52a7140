namespace Geometry
{
    /// <summary>
    /// An item drawn at the depth of its layer.
    /// </summary>
    public class DepthItem
    {
        private readonly Layer c_Layer;

        public DepthItem(
            Layer layer)
        {
            c_Layer = layer;
        }

        public float NodeLayer()
        {
            return c_Layer.Depth;
        }
    }
}
