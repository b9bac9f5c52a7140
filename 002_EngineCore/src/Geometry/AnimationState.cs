/*
 * Declares a parameterless delegate returning a float, and two int-backed enums: Stage (Begin,
 * Update, End) and Mode (Off, Forward, Backward).
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public delegate float FloatProvider();

    public enum Stage : int
    {
        Begin = 0,
        Update = 1,
        End = 2,
    }

    public enum Mode : int
    {
        Off = 0,
        Forward = 1,
        Backward = 2,
    }
}
