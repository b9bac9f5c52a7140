/*
 * A list-backed collection of ActionEntry steps: the AddStep overloads build each entry through
 * the overridable CreateStep and fall back to the object and tag given to the constructor when a
 * call omits them. The other ICollection members delegate to the inner List, and IsReadOnly is
 * always false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public class StepCollection<ActionType, T1, T2> : ICollection<ActionEntry<ActionType, T1, T2>>
    {
        private T2 _defaultTag;
        private object _object;
        private List<ActionEntry<ActionType, T1, T2>> _StepList = new List<ActionEntry<ActionType, T1, T2>>();

        public StepCollection(T2 defaultTag, object obj)
        {
            this._defaultTag = defaultTag;
            this._object = obj;
        }

        /// <summary>
        /// The List enumerator throws InvalidOperationException if steps are added or removed while
        /// enumerating.
        /// </summary>
        public IEnumerator<ActionEntry<ActionType, T1, T2>> GetEnumerator()
        {
            return this._StepList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._StepList.GetEnumerator();
        }

        protected T2 GetDefaultTag()
        {
            return this._defaultTag;
        }

        /// <summary>
        /// Subclasses override this to build a different entry; the arguments arrive as action,
        /// tag, object, interval, not in AddStep's order.
        /// </summary>
        protected virtual ActionEntry<ActionType, T1, T2> CreateStep(NamedAction<ActionType, T1, T2> a, T2 b, object e, TickInterval i)
        {
            return new ActionEntry<ActionType, T1, T2>(a, b, e, i);
        }

        /// <summary>
        /// No duplicate check: the same entry can be added twice, and Remove then takes out only
        /// the first occurrence.
        /// </summary>
        public void Add(ActionEntry<ActionType, T1, T2> actionStep)
        {
            this._StepList.Add(actionStep);
        }

        public void AddStep(NamedAction<ActionType, T1, T2> action, TickInterval interval, object obj, T2 tag)
        {
            this.Add(this.CreateStep(action, tag, obj, interval));
        }

        /// <summary>
        /// Uses both constructor defaults; the next overload replaces only the object.
        /// </summary>
        public void AddStep(NamedAction<ActionType, T1, T2> action, TickInterval interval)
        {
            this.AddStep(action, interval, this._object, this._defaultTag);
        }

        public void AddStep(NamedAction<ActionType, T1, T2> action, TickInterval interval, object obj)
        {
            this.AddStep(action, interval, obj, this._defaultTag);
        }


        public void Clear()
        {
            this._StepList.Clear();
        }

        public bool Contains(ActionEntry<ActionType, T1, T2> actionStep)
        {
            return this._StepList.Contains(actionStep);
        }

        public void CopyTo(ActionEntry<ActionType, T1, T2>[] array, int index)
        {
            this._StepList.CopyTo(array, index);
        }

        public int Count
        {
            get
            {
                return this._StepList.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(ActionEntry<ActionType, T1, T2> item)
        {
            return this._StepList.Remove(item);
        }


    }
}
