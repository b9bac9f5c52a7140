/*
 * Holds six private settings that the XNA content serializer fills from content data; each field
 * is marked optional, so content may omit any of them.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Joints;

namespace EngineResources
{
    [Obfuscation(Exclude = true)]
    public struct AudioPlayControl
    {
        /// <summary>
        /// The attribute makes these private fields serializable; an omitted element leaves its
        /// float at 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
        private float Attack;
        [ContentSerializer(Optional = true)]
        private float Decay;
        [ContentSerializer(Optional = true)]
        private float Sustain;
        [ContentSerializer(Optional = true)]
        private float Release;
        /// <summary>
        /// If omitted, LoopCount stays 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
         private int LoopCount;
        /// <summary>
        /// If omitted, Retrigger stays false.
        /// </summary>
        [ContentSerializer(Optional = true)]
        private bool Retrigger;
  }
}
