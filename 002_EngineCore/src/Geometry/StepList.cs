/*
 * Holds ActionList items in an array grown by one on each Add, while TaggedStep pairs one
 * ActionList with a tag of any type.
 */
using System;

namespace Geometry
{
    [System.Reflection.DefaultMemberAttribute("Item")]
    public class StepList<ActionType, T1, T2>
    {
        private ActionList<ActionType, T1, T2>[] _list;

        public StepList() { }

        public StepList(ActionList<ActionType, T1, T2>[] a)
        {
            // Keeps the caller's array itself; a later Add resizes into a new array, so the
            // caller's array stops seeing additions.
            this._list = a;
        }

        public ActionList<ActionType, T1, T2> GetItem(int idx)
        {
            return this._list[idx];
        }

        public int GetCount()
        {
            int a = 0;

            // Before any Add on a parameterless instance the array is null, so the count is 0
            // while GetItem would throw.
            if (this._list == null)
            {
                return a;
            }

            return this._list.Length;
        }

        public void Add(ActionList<ActionType, T1, T2> a)
        {
            // Each Add copies the whole array, so n additions cost O(n²) element copies.
            if (this._list == null) this._list = new ActionList<ActionType, T1, T2>[1];
            else System.Array.Resize<ActionList<ActionType, T1, T2>>(ref this._list, this._list.Length + 1);
            this._list[this._list.Length - 1] = a;

        }
    }

    public class TaggedStep<ActionType, T1, T2, T3>
    {
        private ActionList<ActionType, T1, T2> _actionSteps;
        private T3 _object;

        public TaggedStep(ActionList<ActionType, T1, T2> a, T3 b)
        {
            this._actionSteps = a;
            this._object = b;
        }

        public ActionList<ActionType, T1, T2> GetStep()
        {
            return this._actionSteps;
        }

        public T3 GetTag()
        {
            return this._object;
        }
    }

}
