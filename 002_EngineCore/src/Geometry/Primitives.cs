/*
 * Small value types and contracts for spatial code. PackedRegion holds three 16-bit indices and an
 * insertion flag. PackedBounds stores box extents as 16-bit integers per axis, plus one byte of
 * flags. FloatRect is a float rectangle. Two interfaces expose an index, one 32-bit and settable,
 * one 16-bit and set through a method. ActorState and Quality are int-backed enums.
 */
using System;

namespace Geometry
{
    public struct PackedRegion
    {
        public ushort MoveIndex;

        public ushort FreeIndex;

        public ushort QueueIndex;

        public bool IsInserted;
    }

    public struct PackedBounds
    {
        public ushort MinX;

        public ushort MinY;

        public ushort MinZ;

        public ushort MaxX;

        public ushort MaxY;

        public ushort MaxZ;

        public byte Flags;
    }

    public struct FloatRect
    {
        public float X;

        public float Y;

        public float Width;

        public float Height;
    }

    public interface IIndexed
    {
        /// <summary>
        /// Read-write 32-bit index, unlike IShortIndexed, where the 16-bit index is read-only and
        /// changed only through SetIndex.
        /// </summary>
        uint Index { get; set; }
    }

    public interface IShortIndexed
    {
        ushort Index { get; }

        void SetIndex(ushort a);
    }

    public enum ActorState : int
    {
        Idle = 0,
        Walking = 1,
        /// <summary>
        /// Values are explicit, so Jumping is 3 and no member has the value 2.
        /// </summary>
        Jumping = 3,
        Falling = 4,
        Dead = 5,
    }

    public enum Quality : int
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }
}
