/*
 * Switches firing of a ChangeNotifier's action on and off through a value store bound to the
 * scene's static-layer channel. The notifier supplies the action, the scene's current tick and the
 * interval. Enabling schedules that action, and disabling resets the store.
 */
namespace App.Input
{
    using Microsoft.Xna.Framework;
    using Geometry;

    public sealed class Toggle
    {
        public readonly ChangeNotifier Notifier;
        internal ValueStore Store;

        public Toggle(ChangeNotifier e, Node f)
        {
            this.Notifier = e;
            this.Store = new ValueStore(e.Scheduler.GetChannel(ActorScene.Layer.Static), f);
            return;
        }

        public bool IsEnabled
        {
            get
            {
                return ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>)this.Store).IsEnabled;
            }
            set
            {
                // Setting the value it already has returns early, so enabling twice does not
                // schedule the action a second time.
                if (((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>)this.Store).IsEnabled == value)
                {
                    return;
                }

                ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>)this.Store).IsEnabled = value;
                // Enabling schedules the first run one interval after the current tick and passes
                // the interval as well; for example, tick 100 with interval 5 gives a start of
                // 105. Disabling falls through to Reset.
                if (value)
                {
                    ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>)this.Store).Schedule(this.Notifier.Subject, Tick.Add(this.Notifier.Scheduler.CurrentTick, this.Notifier.Interval), this.Notifier.Interval);
                    return;
                }

                ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>)this.Store).Reset();
            }
        }
    }
}
