/*
 * Pairs a sprite rigid body's name with its Farseer Physics vertex lists, one per polygon.
 */
using System.Collections.Generic;
using System.Reflection;
using FarseerPhysics.Common;

namespace Daldevio.Engine.Resources
{
    [Obfuscation(Exclude = true)]
    public class SpriteRigidBodyResource
    {
        public string Name;
        public List<Vertices> VertexLists;
    }
}
