namespace Geometry {
    //Tags the scope ids of commands
    public sealed class ScopeTag { }
}
