/*
 * A public, mutable struct that carries a position, a normal, a tint, an alignment and a set of
 * float parameters. Being a value type, it is copied whole on assignment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace App.Input
{
    public struct VertexData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Color Tint;
        public float Scale;
        /// <summary>
        /// This is a nested enum, named VertexData.Alignment from outside. Its None value is 0, so
        /// a default-initialised struct has no alignment.
        /// </summary>
        public enum Alignment
        {
            None = 0,
            Start = 1,
            End = 2,
            Middle = 3,
        }
        public Alignment Align;
        public float Width;
        public float Height;
        public float Depth;
        public float Rotation;
        public float Opacity;
        public float Speed;
        public float Weight;
        public float Friction;
    }
}
