using System;
using Microsoft.Xna.Framework;

namespace App.Input
{
    public sealed class ChangeNotifier
    {
        public static readonly DefaultComparer<ValueSource> EmptySource = default(DefaultComparer<ValueSource>);
        internal Subscriber Subject;
        public readonly Host Host;
        internal Scene Scheduler;
        public readonly DefaultComparer<Subscriber> Initial = default(DefaultComparer<Subscriber>);

        public ChangeNotifier(Scene e, Host f)
        {
            this.Scheduler = e;
            this.Subject = new Subscriber(EmptySource, this.Initial);
            ((ISource<DefaultComparer<Subscriber>, DefaultComparer<ValueSource>, Animator>)this.Subject).Subscribe(new ValueEventArgs<Animator>(this.OnValueChanged));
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
