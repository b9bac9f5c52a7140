/*
 * Plain data pairing an integer bone id with its name.
 */
using Microsoft.Xna.Framework;


namespace Daldevio.Engine.Resources
{
    public struct Bone
    {
        public int Id;

        public string Name;
    }
}
