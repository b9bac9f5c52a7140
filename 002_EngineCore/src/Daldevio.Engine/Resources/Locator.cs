/*
 * Plain data for a named locator: an integer id, a name, a path string and a transform matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Daldevio.Engine.Resources
{
    public struct Locator
    {
        public int Id;

        public string Name;

        public string Path;

        public Matrix Transform;
    }
}
