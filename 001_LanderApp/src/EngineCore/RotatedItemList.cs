using Geometry;

namespace EngineCore
{
    /// <summary>
    /// A handle table whose items stay in place when their handle is released, so that a handle still held
    /// finds the item it had (the effect voices are reused this way).
    /// </summary>
    public sealed class RotatedItemList<T> : HandleTable<T>
    {
        public RotatedItemList(ushort capacity)
            : base(capacity)
        {
        }
    }
}

// Namespaces the game's files import (LandingPad.cs, OptionsScreen.cs) with nothing of them in use.
namespace Daldevio.Framework
{
}

namespace Daldevio.Engine.Hidef
{
}
