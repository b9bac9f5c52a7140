using System;
using Microsoft.Xna.Framework;
using Geometry;
using Subscriber = Geometry.ScheduledAction2;
using ValueSource = Geometry.Group;
using Host = Geometry.TickInterval;
using Scene = Geometry.ActorScene;
using Animator = Geometry.Node;
using ChangedHandler = Geometry.Node.Handler;

namespace App.Input
{
    public sealed class ChangeNotifier
    {
        public static readonly UniqueId2<ValueSource> EmptySource = default(UniqueId2<ValueSource>);
        internal Subscriber Subject;
        public readonly Host Host;
        internal Scene Scheduler;
        public readonly UniqueId2<Subscriber> Initial = default(UniqueId2<Subscriber>);

        public ChangeNotifier(Scene e, Host f)
        {
            this.Scheduler = e;
            this.Subject = new Subscriber(EmptySource, this.Initial);
            ((NamedAction<UniqueId2<Subscriber>, UniqueId2<ValueSource>, Animator>)this.Subject).AddHandler(new DataAction<Animator>(this.OnValueChanged));
            this.Host = f;
            return;
        }

        #region Events

        public event ChangedHandler Changed;

        private void OnValueChanged(Animator e, Object f)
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
