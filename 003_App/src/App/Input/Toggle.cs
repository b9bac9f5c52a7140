namespace App.Input
{
    using Microsoft.Xna.Framework;

    public sealed class Toggle
    {
        public readonly ChangeNotifier Notifier;
        internal ValueStore Store;

        public Toggle(ChangeNotifier e, Animator f)
        {
            this.Notifier = e;
            this.Store = new ValueStore(e.Scheduler.GetChannel(Scene.ChannelKind.Input), f);
            return;
        }

        public bool IsEnabled
        {
            get
            {
                return ((IStore<DefaultComparer<ValueStore>, DefaultComparer<Subscriber>, DefaultComparer<ValueSource>, Animator>)this.Store).IsEnabled;
            }
            set
            {
                if (((IStore<DefaultComparer<ValueStore>, DefaultComparer<Subscriber>, DefaultComparer<ValueSource>, Animator>)this.Store).IsEnabled == value)
                {
                    return;
                }

                ((IStore<DefaultComparer<ValueStore>, DefaultComparer<Subscriber>, DefaultComparer<ValueSource>, Animator>)this.Store).IsEnabled = value;
                if (value)
                {
                    ((IStore<DefaultComparer<ValueStore>, DefaultComparer<Subscriber>, DefaultComparer<ValueSource>, Animator>)this.Store).Start(this.Notifier.Subject, Combiner.Combine(this.Notifier.Scheduler.GetTime(), this.Notifier.Host), this.Notifier.Host);
                    return;
                }

                ((IStore<DefaultComparer<ValueStore>, DefaultComparer<Subscriber>, DefaultComparer<ValueSource>, Animator>)this.Store).Reset();
            }
        }
    }
}
