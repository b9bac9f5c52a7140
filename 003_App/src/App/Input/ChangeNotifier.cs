/*
 * Wraps a scheduled action so that each time it fires with a Node, every subscriber to Changed
 * receives that Node, and the object argument is dropped. The constructor also keeps the scene and
 * the tick interval, which Toggle reads when it schedules the action.
 */
using System;
using Microsoft.Xna.Framework;
using Geometry;

namespace App.Input
{
    public sealed class ChangeNotifier
    {
        public static readonly UniqueId2<Group> EmptySource = default(UniqueId2<Group>);
        internal ScheduledAction2 Subject;
        public readonly TickInterval Interval;
        internal ActorScene Scheduler;
        public readonly UniqueId2<ScheduledAction2> Initial = default(UniqueId2<ScheduledAction2>);

        public ChangeNotifier(ActorScene e, TickInterval f)
        {
            this.Scheduler = e;
            this.Subject = new ScheduledAction2(EmptySource, this.Initial);
            ((NamedAction<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>)this.Subject).AddHandler(new DataAction<Node>(this.OnValueChanged));
            this.Interval = f;
            return;
        }

        #region Events

        public event Node.Handler Changed;

        /// <summary>
        /// When no handler is attached this does nothing, so the action may fire before anyone
        /// subscribes.
        /// </summary>
        private void OnValueChanged(Node e, Object f)
        {
            if (Changed == null)
            {
                return;
            }
            else
            {
                Changed(e);
                return;
            }
        }

        #endregion
    }
}
