/*
 * Small event and serialization helpers: the Signal classes keep handler sets for zero to three
 * arguments, created on first add and set back to null when the last one is removed, so raising
 * with no listeners costs one null check. ValueHolder boxes a mutable value, ArgSlot is an empty
 * generic marker, and StreamVectorExtensions writes and reads Vector2 and AABox2 values as raw
 * 4-byte floats.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Geometry
{
    public sealed class ArgSlot<TSender, T1> {} // indicates a handler taking two parameters, the sender and the args.

    public sealed class Signal
    {
        private ObjectSet<Action> handlers;

        public void AddHandler(Action cb)
        {
            // Lazy creation means a signal that never gets handlers holds no set at all.
            if (handlers == null) handlers = new ObjectSet<Action>();
            handlers.Add(cb);
        }
        public void RemoveHandler(Action cb)
        {
            // Removing from a signal with no handlers does nothing.
            if (handlers == null) return;
            bool removed = handlers.Remove(cb);
            // Going back to null lets Raise exit early and the next AddHandler start a fresh set.
            if (handlers.Count == 0) handlers = null;
        }
        public void Raise()
        {
            if (handlers == null) return;
            using (IEnumerator<Action> e = handlers.EnumerateItems())
            {
                while (e.MoveNext())
                {
                    // Handlers run in the set's enumeration order on the raising thread; the using
                    // block disposes the enumerator even if a handler throws.
                    e.Current();
                }
            }
        }
    }

    public sealed class Signal1<T>
    {
        private ObjectSet<Action<T>> handlers;

        public void AddHandler(Action<T> cb)
        {
            if (handlers == null) handlers = new ObjectSet<Action<T>>();
            handlers.Add(cb);
        }
        public void RemoveHandler(Action<T> cb)
        {
            if (handlers == null) return;
            bool removed = handlers.Remove(cb);
            if (handlers.Count == 0) handlers = null;
        }
        public void Raise(T value)
        {
            if (handlers == null) return;
            using (IEnumerator<Action<T>> e = handlers.EnumerateItems())
            {
                while (e.MoveNext())
                {
                    e.Current(value);
                }
            }
        }
    }

    public sealed class Signal2<TSender, T1>
    {
        private ObjectSet<Action<TSender, T1>> handlers;

        public void AddHandler(Action<TSender, T1> cb)
        {
            if (handlers == null) handlers = new ObjectSet<Action<TSender, T1>>();
            handlers.Add(cb);
        }
        public void RemoveHandler(Action<TSender, T1> cb)
        {
            if (handlers == null) return;
            bool removed = handlers.Remove(cb);
            if (handlers.Count == 0) handlers = null;
        }
        /// <summary>
        /// The sender comes first, then the argument.
        /// </summary>
        public void Raise(TSender sender, T1 arg)
        {
            if (handlers == null) return;
            using (IEnumerator<Action<TSender, T1>> e = handlers.EnumerateItems())
            {
                while (e.MoveNext())
                {
                    e.Current(sender, arg);
                }
            }
        }
    }

    public sealed class Signal3<TSender, T1, T2>
    {
        private ObjectSet<Action<TSender, T1, T2>> handlers;

        public void AddHandler(Action<TSender, T1, T2> cb)
        {
            if (handlers == null) handlers = new ObjectSet<Action<TSender, T1, T2>>();
            handlers.Add(cb);
        }
        public void RemoveHandler(Action<TSender, T1, T2> cb)
        {
            if (handlers == null) return;
            handlers.Remove(cb);
            if (handlers.Count == 0) handlers = null;
        }
        public void Raise(TSender sender, T1 arg1, T2 arg2)
        {
            if (handlers == null) return;
            using (IEnumerator<Action<TSender, T1, T2>> e = handlers.EnumerateItems())
            {
                while (e.MoveNext())
                {
                    e.Current(sender, arg1, arg2);
                }
            }
        }
    }

    public sealed class ValueHolder<T>
    {
        /// <summary>
        /// Public field, read and written directly through the shared holder.
        /// </summary>
        public T Value;
    }

    public static class StreamVectorExtensions
    {
        public static void WriteVector2(this System.IO.Stream s, Microsoft.Xna.Framework.Vector2 v)
        {
            // BitConverter uses the machine's byte order, so the 8 bytes are X then Y in that
            // order and read back correctly only on a machine of the same endianness.
            byte[] bx = BitConverter.GetBytes(v.X);
            byte[] by = BitConverter.GetBytes(v.Y);
            s.Write(bx, 0, 4);
            s.Write(by, 0, 4);
        }

        public static void ReadVector2(this System.IO.Stream s, out Microsoft.Xna.Framework.Vector2 v)
        {
            byte[] b = new byte[8];
            // ReadExactly throws EndOfStreamException if fewer than 8 bytes remain, so a short
            // stream never yields a half-filled vector.
            s.ReadExactly(b, 0, 8);
            v = new Microsoft.Xna.Framework.Vector2(BitConverter.ToSingle(b, 0), BitConverter.ToSingle(b, 4));
        }

        public static void WriteBounds(this System.IO.Stream s, AABox2 q)
        {
            // The layout is Center then Extents, 16 bytes in all, which ReadBounds reads back in
            // one block.
            StreamVectorExtensions.WriteVector2(s, q.Center);
            StreamVectorExtensions.WriteVector2(s, q.Extents);
        }

        public static void ReadBounds(this System.IO.Stream s, out AABox2 q)
        {
            byte[] b = new byte[16];
            // Offsets 0 and 4 hold Center.X and Center.Y, and offsets 8 and 12 hold Extents.X and
            // Extents.Y, matching WriteBounds.
            s.ReadExactly(b, 0, 16);
            q = new AABox2();
            q.Center = new Microsoft.Xna.Framework.Vector2(BitConverter.ToSingle(b, 0), BitConverter.ToSingle(b, 4));
            q.Extents = new Microsoft.Xna.Framework.Vector2(BitConverter.ToSingle(b, 8), BitConverter.ToSingle(b, 12));
        }
    }
}
