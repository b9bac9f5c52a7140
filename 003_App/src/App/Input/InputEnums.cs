/*
 * Groups the enumerations for the input layer. Every member has an explicit value, so stored or
 * cast integers keep their meaning even if members are reordered.
 */
namespace App.Input
{
    public enum TransitionState
    {
        Idle = 0,
        Active = 1,
        Closed = 2,
    }

    /// <summary>
    /// This enum is internal, so unlike the others here it cannot appear in public signatures
    /// outside this assembly.
    /// </summary>
    internal enum CursorMode
    {
        Hidden = 0,
        Visible = 1,
        Locked = 2,
    }

    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
        Unsorted = 2,
    }

    public enum Priority
    {
        Low = 0,
        Normal = 1,
        High = 2,
    }

    /// <summary>
    /// The values run from 0 to 27 and match their names, giving 28 slots. Casting an int outside
    /// that range still compiles but names no member.
    /// </summary>
    public enum SlotId
    {
        Slot0 = 0,
        Slot1 = 1,
        Slot2 = 2,
        Slot3 = 3,
        Slot4 = 4,
        Slot5 = 5,
        Slot6 = 6,
        Slot7 = 7,
        Slot8 = 8,
        Slot9 = 9,
        Slot10 = 10,
        Slot11 = 11,
        Slot12 = 12,
        Slot13 = 13,
        Slot14 = 14,
        Slot15 = 15,
        Slot16 = 16,
        Slot17 = 17,
        Slot18 = 18,
        Slot19 = 19,
        Slot20 = 20,
        Slot21 = 21,
        Slot22 = 22,
        Slot23 = 23,
        Slot24 = 24,
        Slot25 = 25,
        Slot26 = 26,
        Slot27 = 27,
    }

    public enum Direction
    {
        /// <summary>
        /// None is 0, which is the default value of a Direction field, so an unset direction reads
        /// as None.
        /// </summary>
        None = 0,
        North = 1,
        East = 2,
        South = 3,
        West = 4,
    }

    public enum LoadState
    {
        /// <summary>
        /// Unloaded is 0 and is therefore the default state.
        /// </summary>
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
        Cancelled = 4,
    }

    public enum Phase
    {
        Start = 0,
        Update = 1,
        End = 2,
    }

    public enum Layer
    {
        /// <summary>
        /// Invalid is -1, below Background, while the real layers run from 0 to 3.
        /// </summary>
        Invalid = -1,
        Background = 0,
        Middle = 1,
        Foreground = 2,
        Overlay = 3,
    }
}
