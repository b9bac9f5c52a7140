/*
 * Abstract visitor; subclasses implement Begin, Step and End, each taking a Context.
 */
namespace Geometry
{
    public abstract class Visitor
    {
        public abstract void Begin(Context context);
        public abstract void Step(Context context);
        public abstract void End(Context context);
    }
}
