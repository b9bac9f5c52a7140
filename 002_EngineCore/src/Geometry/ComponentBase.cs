namespace Geometry {
    public abstract class ComponentBase
	{
	}
}
