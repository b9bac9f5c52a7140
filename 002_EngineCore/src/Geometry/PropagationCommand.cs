/*
 * Delegate shapes for scheduled and parameterised work, and a Scheduled pair that ties a value to
 * the Tick it belongs to.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry
{
    public delegate void ScheduledAction<TSchedule>(TSchedule ActionSchedule);

    /// <summary>
    /// Callback generic over the schedule type and two payload types; it also gets the activation
    /// tick and an untyped parameter.
    /// </summary>
    public delegate void ActionCallback<TSchedule, T1, T2>(TSchedule ActionSchedule, Tick ActivationTick, T1 Action, T2 ActionData, object Parameter);

    public delegate void DataAction<TData>(TData ActionData, object Parameter);

    public struct Scheduled<TValue>
    {
        public Tick Tick;

        public TValue Value;
    }

    public delegate void ParametersAction(WorkItemArgs Parameters);

    public delegate void ConfigureAction(IndexedValue parameters);

    /// <summary>
    /// Completion callback that is given the job's unsigned sequence number together with its
    /// argument object.
    /// </summary>
    public delegate void JobCompletedHandler(uint sequenceNumber, CallbackArgs jobData);
}
