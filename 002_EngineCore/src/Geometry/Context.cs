namespace Geometry
{
    public class Context
    {
    }

    public class View
    {
    }
}
