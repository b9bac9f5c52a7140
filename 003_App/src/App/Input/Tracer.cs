using System;
using Geometry;
using Span = Geometry.TriggerCommand;
using Token = Geometry.Command;
using Provider = Geometry.CommandManager;
using Factory = Geometry.ScopeTag;
using Callback = Geometry.EventAction;
using Completion = Geometry.FloatProvider;

namespace App.Input
{
    public sealed class Tracer
    {
        private Provider provider;
        private CommandRouter tracker;

        public Tracer(KeyboardTracker e)
        {
            this.Initialize(e);
        }

        public Provider Provider
        {
            get
            {
                return this.provider;
            }
        }

        public CommandRouter Tracker
        {
            get
            {
                return this.tracker;
            }
        }

        private void Initialize(KeyboardTracker e)
        {
            this.provider = new Provider();
            this.tracker = new CommandRouter();
            this.tracker.CommandResolver = this.provider;
            this.tracker.InputSource = e;
            this.tracker.IsEnabled = true;
        }

        private Span CreateCore(String e, KeyCombo f, UniqueId2<Factory> g, Callback h, Callback i, Callback j, Completion k)
        {
            UniqueId2<Token> l = UniqueId2<Token>.Next();
            this.Tracker.Bind(f, l);
            Span m = new Span(l, e, g, h, i, j, k);
            this.Provider.Register(m);
            return m;
        }

        public Span Create(String e, KeyCombo f)
        {
            return this.CreateCore(e, f, UniqueId2<Factory>.Empty, null, null, null, null);
        }

        public Span Create(String e, KeyCombo f, UniqueId2<Factory> g)
        {
            return this.CreateCore(e, f, g, null, null, null, null);
        }

        public Span Create(String e, KeyCombo f, UniqueId2<Factory> g, Callback h, Callback i, Callback j, Completion k)
        {
            if (h != null && i == null)
            {
                throw new ArgumentNullException("Stop delegate must be valid if start delegate is valid.");
            }
            else if (h == null && i != null)
            {
                throw new ArgumentNullException("Start delegate must be valid if stop delegate is valid.");
            }

            return this.CreateCore(e, f, g, h, i, j, k);
        }

        public Span Create(String e, KeyCombo f, Callback g, Callback h, Callback i, Completion j)
        {
            return this.CreateCore(e, f, UniqueId2<Factory>.Empty, g, h, i, j);
        }

        public Span Create(String e, KeyCombo f, UniqueId2<Factory> g, Callback h, Callback i)
        {
            if (h != null && i != null)
            {
                return this.CreateCore(e, f, g, h, i, null, null);
            }

            throw new ArgumentNullException("Both delegates must be valid.");
        }

        public Span Create(String e, KeyCombo f, Callback g, Callback h)
        {
            return this.CreateCore(e, f, UniqueId2<Factory>.Empty, g, h, null, null);
        }

        public Span Create(String e, KeyCombo f, UniqueId2<Factory> g, Callback h)
        {
            return this.CreateCore(e, f, g, null, null, h, null);
        }

        public Span Create(String e, KeyCombo f, Callback g)
        {
            return this.CreateCore(e, f, UniqueId2<Factory>.Empty, null, null, g, null);
        }

        private Span CreateCore(UniqueId2<Token> e, String f, KeyCombo g, UniqueId2<Factory> h, Callback i, Callback j, Callback k, Completion l)
        {
            UniqueId2<Token> m = UniqueId2<Token>.Next();
            this.Tracker.Bind(g, m);
            Span n = new Span(m, f, h, i, j, k, l);
            this.Provider.Register(e, n);
            return n;
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g)
        {
            return this.CreateCore(e, f, g, UniqueId2<Factory>.Empty, null, null, null, null);
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, UniqueId2<Factory> h)
        {
            return this.CreateCore(e, f, g, h, null, null, null, null);
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, UniqueId2<Factory> h, Callback i, Callback j, Callback k, Completion l)
        {
            if (i != null && j == null)
            {
                throw new ArgumentNullException("Stop delegate must be valid if start delegate is valid.");
            }
            else if (i == null && j != null)
            {
                throw new ArgumentNullException("Start delegate must be valid if stop delegate is valid.");
            }

            return this.CreateCore(e, f, g, h, i, j, k, l);
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, Callback h, Callback i, Callback j, Completion k)
        {
            return this.CreateCore(e, f, g, UniqueId2<Factory>.Empty, h, i, j, k);
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, UniqueId2<Factory> h, Callback i, Callback j)
        {
            if (i != null && j != null)
            {
                return this.CreateCore(e, f, g, h, i, j, null, null);
            }

            throw new ArgumentNullException("Both delegates must be valid.");
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, Callback h, Callback i)
        {
            return this.CreateCore(e, f, g, UniqueId2<Factory>.Empty, h, i, null, null);
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, UniqueId2<Factory> h, Callback i)
        {
            return this.CreateCore(e, f, g, h, null, null, i, null);
        }

        public Span Create(UniqueId2<Token> e, String f, KeyCombo g, Callback h)
        {
            return this.CreateCore(e, f, g, UniqueId2<Factory>.Empty, null, null, h, null);
        }
    }
}
