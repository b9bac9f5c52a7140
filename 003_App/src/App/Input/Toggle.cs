namespace App.Input
{
    using Microsoft.Xna.Framework;
    using Geometry;
    using Subscriber = Geometry.ScheduledAction2;
    using ValueSource = Geometry.Group;
    using Scene = Geometry.ActorScene;
    using Animator = Geometry.Node;
    using Combiner = Geometry.Tick;

    public sealed class Toggle
    {
        public readonly ChangeNotifier Notifier;
        internal ValueStore Store;

        public Toggle(ChangeNotifier e, Animator f)
        {
            this.Notifier = e;
            this.Store = new ValueStore(e.Scheduler.GetChannel(Scene.Layer.Static), f);
            return;
        }

        public bool IsEnabled
        {
            get
            {
                return ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<Subscriber>, UniqueId2<ValueSource>, Animator>)this.Store).IsEnabled;
            }
            set
            {
                if (((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<Subscriber>, UniqueId2<ValueSource>, Animator>)this.Store).IsEnabled == value)
                {
                    return;
                }

                ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<Subscriber>, UniqueId2<ValueSource>, Animator>)this.Store).IsEnabled = value;
                if (value)
                {
                    ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<Subscriber>, UniqueId2<ValueSource>, Animator>)this.Store).Schedule(this.Notifier.Subject, Combiner.Add(this.Notifier.Scheduler.CurrentTick, this.Notifier.Host), this.Notifier.Host);
                    return;
                }

                ((ActionScheduler<UniqueId2<ValueStore>, UniqueId2<Subscriber>, UniqueId2<ValueSource>, Animator>)this.Store).Reset();
            }
        }
    }
}
