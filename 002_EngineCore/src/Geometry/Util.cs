/*
 * Gathers small engine utilities. ObservableDictionary raises events around inserts and removals.
 * SlotAllocator is a fixed-size allocator keyed by ushort that uses 65535 as its empty marker.
 * ActionEntry and ActionList sum their priorities with TickInterval. FloatRange handles clamping
 * and interpolation, and EulerConversion builds an XNA Quaternion from three angles. IndexTriple
 * also uses the 65535 empty value, and SlotAllocator resets every IndexTriple in its pool when it
 * is constructed.
 */
namespace Geometry
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Wraps a Dictionary, raising Removing before an entry leaves and Added after one enters;
    /// reads and enumeration go straight to the inner dictionary and raise nothing.
    /// </summary>
    public sealed class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> data = new Dictionary<TKey, TValue>();

        public ObservableDictionary()
        {
        }

        public event Observers_Action Added;

        public event Observers_ChangeAction Removing;

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.data.GetEnumerator();
        }

        public IEnumerator<System.Collections.Generic.KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.data.GetEnumerator();
        }

        public IEnumerable<TKey> Keys
        {
            get { return this.data.Keys; }
        }

        public IEnumerable<TValue> Values
        {
            get { return this.data.Values; }
        }

        public TValue this[TKey key]
        {
            get { return this.data[key]; }
            // Replacing an existing key raises Removing with the old value and then Added with the
            // new one; a new key raises only Added.
            set
            {
                if (this.Removing != null)
                {
                    TValue b;
                    if (this.TryGetValue(key, out b))
                        this.Removing(key, b);
                }
                this.data[key] = value;
                if (this.Added != null)
                    this.Added(key, value);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key before Added can fire, so handlers never see a
        /// rejected insert.
        /// </summary>
        public void Add(TKey key, TValue data)
        {
            this.data.Add(key, data);
            if (this.Added != null)
                this.Added(key, data);
        }

        /// <summary>
        /// Removing fires for each entry while the inner dictionary is still intact; a handler that
        /// changes this dictionary during the loop breaks the enumeration with
        /// InvalidOperationException.
        /// </summary>
        public void Clear()
        {
            if (this.Removing != null)
            {
                foreach (System.Collections.Generic.KeyValuePair<TKey, TValue> keyValuePair in this.data)
                    this.Removing(keyValuePair.Key, keyValuePair.Value);
            }
            this.data.Clear();
        }

        public int Count
        {
            get { return this.data.Count; }
        }

        /// <summary>
        /// A missing key raises no event and leaves the dictionary unchanged.
        /// </summary>
        public void Remove(TKey key)
        {
            TValue b;
            if (this.Removing != null && this.TryGetValue(key, out b))
                this.Removing(key, b);
            this.data.Remove(key);
        }

        public bool ContainsKey(TKey key)
        {
            return this.data.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue data)
        {
            return this.data.TryGetValue(key, out data);
        }

        /// <summary>
        /// Both delegate types take the same key and value arguments; Removing uses the first and
        /// Added the second.
        /// </summary>
        public delegate void Observers_ChangeAction(TKey key, TValue value);
        public delegate void Observers_Action(TKey key, TValue value);
    }

    public sealed class Sentinel
    {
    }

    internal sealed class InternalSentinel
    {
    }

    /// <summary>
    /// Three ushort indices where 65535 marks an unused slot, the same value SlotAllocator uses as
    /// emptyIndex.
    /// </summary>
    public struct IndexTriple
    {
        public ushort First;
        public ushort Second;
        public ushort Third;

        public void Reset()
        {
            this.Third = this.Second = this.First = (ushort)65535;
        }
    }

    public sealed partial class SlotAllocator<T>
    {
        private const int capacity = 20000;
        private const int elementCapacity = 500;
        private const ushort emptyIndex = 65535;
        private ushort availableCount;
        private EndpointPool<IndexTriple> sets = new EndpointPool<IndexTriple>(40000);
        private EndpointPool<PackedBounds> elements = new EndpointPool<PackedBounds>(20000);
        /// <summary>
        /// With 500 slots, only keys 0 to 499 are valid; a larger key makes Contains throw
        /// IndexOutOfRangeException.
        /// </summary>
        public readonly ushort[] lookup = new ushort[500];
        /// <summary>
        /// Because numIndices starts at the empty marker, FreeAll on a fresh allocator does no
        /// work.
        /// </summary>
        private ushort numIndices = emptyIndex;

        /// <summary>
        /// Marks every lookup slot and every IndexTriple in the sets pool as empty; the elements
        /// pool is left as constructed.
        /// </summary>
        public SlotAllocator()
        {
            for (int i = 0; i < this.lookup.Length; ++i)
                this.lookup[i] = emptyIndex;
            for (int index = 0; index < this.sets.Data.Length; ++index)
                this.sets.Data[index].Reset();
        }

        public int Count
        {
            get { return (int)this.availableCount; }
        }

        /// <summary>
        /// ushort.MaxValue equals emptyIndex, so a key counts as present once its lookup slot holds
        /// any other index.
        /// </summary>
        public bool Contains(ushort key)
        {
            return (int)this.lookup[(int)key] != (int)ushort.MaxValue;
        }

        public event Action<ushort, ushort> Allocated;

        public event Action<ushort, ushort> Released;

        /// <summary>
        /// Calls RemoveIndex on the current numIndices until that field reads 65535, so the loop
        /// ends only when RemoveIndex moves numIndices to the empty marker.
        /// </summary>
        public void FreeAll()
        {
            while ((int)this.numIndices != (int)ushort.MaxValue)
                this.RemoveIndex(this.numIndices);
        }

        public PackedBounds GetEntry(ushort index)
        {
            return this.elements.Data[(int)index];
        }
    }

    public class ActionEntry<T0, T1, T2>
    {
        private NamedAction<T0, T1, T2> action;
        private T2 actionData;
        private object actionNode;
        private TickInterval priority;

        /// <summary>
        /// actionData is tested through an object cast, so for a value-type T2 this check never
        /// throws; actionNode may be null and is handed to Raise unchanged.
        /// </summary>
        public ActionEntry(NamedAction<T0, T1, T2> action, T2 actionData, object actionNode, TickInterval priority)
        {
            if (action == null)
                throw new System.ArgumentNullException("action");
            if ((object)actionData == null)
                throw new System.ArgumentNullException("actionData");
            this.action = action;
            this.actionData = actionData;
            this.actionNode = actionNode;
            this.priority = priority;
        }

        public NamedAction<T0, T1, T2> Action
        {
            get { return this.action; }
        }

        public void Invoke()
        {
            this.action.Raise(this.actionData, this.actionNode);
        }

        public TickInterval Priority
        {
            get { return this.priority; }
        }
    }

    /// <summary>
    /// Holds its entries in an array and computes their combined priority once, so reading Priority
    /// is a field read rather than a sum on each call.
    /// </summary>
    public class ActionList<T0, T1, T2>
    {
        private ActionEntry<T0, T1, T2>[] entries;
        private TickInterval priority;

        /// <summary>
        /// Entries keep the collection's enumeration order. Priority starts at TickInterval.Zero
        /// and folds each entry in with TickInterval.Add, so priorities a and b give Add(Add(Zero,
        /// a), b); an empty collection yields no entries and Zero.
        /// </summary>
        public ActionList(System.Collections.Generic.ICollection<ActionEntry<T0, T1, T2>> array)
        {
            this.entries = new ActionEntry<T0, T1, T2>[array.Count];
            this.priority = TickInterval.Zero;
            int index = 0;
            foreach (ActionEntry<T0, T1, T2> entry in array)
            {
                this.entries[index++] = entry;
                this.priority = TickInterval.Add(this.priority, entry.Priority);
            }
        }

        /// <summary>
        /// Takes the entry's priority directly without adding it to Zero; a null entry throws when
        /// its Priority is read.
        /// </summary>
        public ActionList(ActionEntry<T0, T1, T2> single)
        {
            this.entries = new ActionEntry<T0, T1, T2>[1];
            this.entries[0] = single;
            this.priority = single.Priority;
        }

        public ActionEntry<T0, T1, T2> this[int index]
        {
            get { return this.entries[index]; }
        }

        public int Count
        {
            get { return this.entries.Length; }
        }

        public TickInterval Priority
        {
            get { return this.priority; }
        }
    }

    /// <summary>
    /// Nothing keeps Minimum at or below Maximum, so callers must set both fields consistently for
    /// the methods below to give ordered results.
    /// </summary>
    public sealed class FloatRange : IEquatable<FloatRange>
    {
        public float Minimum;
        public float Maximum;

        public FloatRange()
        {
        }

        public FloatRange(float lo, float hi)
        {
            this.Minimum = lo;
            this.Maximum = hi;
        }

        public float Clamp(float val)
        {
            return val < this.Minimum ? this.Minimum : (val > this.Maximum ? this.Maximum : val);
        }

        /// <summary>
        /// Both ends count as inside; NaN fails both comparisons and returns false.
        /// </summary>
        public bool Contains(float val)
        {
            return val < this.Minimum ? false : val <= this.Maximum;
        }

        /// <summary>
        /// Values equal to a bound count as BoundedIn, while LocateInclusive sends them outward.
        /// For the range 0 to 10, Locate(10) is BoundedIn, but LocateInclusive(10) is Over and
        /// LocateInclusive(0) is Under.
        /// </summary>
        public FloatRange.BoundingType Locate(float val)
        {
            return val < this.Minimum ? FloatRange.BoundingType.Under : (val > this.Maximum ? FloatRange.BoundingType.Over : FloatRange.BoundingType.BoundedIn);
        }

        public FloatRange.BoundingType LocateInclusive(float val)
        {
            return val <= this.Minimum ? FloatRange.BoundingType.Under : (val >= this.Maximum ? FloatRange.BoundingType.Over : FloatRange.BoundingType.BoundedIn);
        }

        public enum BoundingType
        {
            Under,
            BoundedIn,
            Over,
        }

        /// <summary>
        /// Returns zero inside the range and otherwise the gap to the nearer bound: for 2 to 5,
        /// DistanceTo(7) and DistanceTo(0) both give 2.
        /// </summary>
        public float DistanceTo(float val)
        {
            return val < this.Minimum ? this.Minimum - val : (val > this.Maximum ? val - this.Maximum : 0.0f);
        }

        public float Span
        {
            get { return this.Maximum - this.Minimum; }
        }

        /// <summary>
        /// delta is clamped to 0..1 first, so for 2 to 6, Lerp(0.25) gives 2 + 4 * 0.25 = 3 and
        /// Lerp(1.5) gives 6.
        /// </summary>
        public float Lerp(float delta)
        {
            return delta < 0.0 ? this.Minimum : (delta > 1.0f ? this.Maximum : this.Minimum + this.Span * delta);
        }

        /// <summary>
        /// Not clamped, so it reverses Lerp only inside 0..1: for 2 to 6, InverseLerp(8) gives 1.5,
        /// and a zero span divides by zero and yields an infinity or NaN.
        /// </summary>
        public float InverseLerp(float val)
        {
            return (val - this.Minimum) / (this.Maximum - this.Minimum);
        }

        /// <summary>
        /// Compares both bounds exactly as floats; a null other throws NullReferenceException.
        /// </summary>
        public bool Equals(FloatRange other)
        {
            return this.Minimum != other.Minimum ? false : this.Maximum == other.Maximum;
        }

        /// <summary>
        /// Steps curVal toward otherVal by force without passing it, then clamps to the range. For
        /// 0 to 10, MoveTowards(3, 8, 2) gives 5, and MoveTowards(9, 20, 5) reaches 14 before the
        /// clamp returns 10.
        /// </summary>
        public float MoveTowards(float curVal, float otherVal, float force)
        {
            if ((double)curVal > (double)otherVal)
            {
                curVal -= force;
                if ((double)curVal < (double)otherVal)
                    curVal = otherVal;
            }
            else if ((double)curVal < (double)otherVal)
            {
                curVal += force;
                if ((double)curVal > (double)otherVal)
                    curVal = otherVal;
            }
            return this.Clamp(curVal);
        }
    }

    public static class EulerConversion
    {
        /// <summary>
        /// Angles are in radians because System.Math.Cos and Sin take radians; each angle is halved
        /// and the cosines and sines are multiplied pairwise into four components.
        /// </summary>
        public static Quaternion EulerToQuaternion(float heading, float pitch, float roll)
        {
            float num1 = (float)System.Math.Cos((double)(heading / 2f));
            float num2 = (float)System.Math.Sin((double)(heading / 2f));
            float num3 = (float)System.Math.Cos((double)(pitch / 2f));
            float num4 = (float)System.Math.Sin((double)(pitch / 2f));
            float num5 = (float)System.Math.Cos((double)(roll / 2f));
            float num6 = (float)System.Math.Sin((double)(roll / 2f));
            float num7 = num1 * num3;
            float num8 = num2 * num4;
            float x = num7 * num5 - num8 * num6;
            float y = num7 * num6 + num8 * num5;
            float z = num2 * num3 * num5 + num1 * num4 * num6;
            float w = num1 * num4 * num5 - num2 * num3 * num6;
            // The XNA constructor takes X, Y, Z, W in that order, so the local y becomes X, z
            // becomes Y, w becomes Z and x becomes W.
            Quaternion quaternion = new Quaternion(y, z, w, x);
            return quaternion;
        }
    }
}
