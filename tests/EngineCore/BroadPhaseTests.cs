using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E8 and E10: the sweep-and-prune broad phase, and the 2D nodes, steering and collision links of Body.
    // The broad phases share one static pool of endpoints: every test that uses them stays in this class.
    public class BroadPhaseTests
    {
        readonly Dictionary<SceneNode, string> names = new Dictionary<SceneNode, string>();
        readonly List<string> added = new List<string>(), removed = new List<string>();

        FixedAgent Agent(string name, float x, float y)
        {
            var agent = new FixedAgent(new Vector2(x, y)) { ZoomLevel = new Scalar { Value = 1f } };
            names[agent] = name;
            return agent;
        }

        string Name(SceneNode first, SceneNode second)
        {
            return string.Concat(new[] { names[first], names[second] }.OrderBy(n => n));
        }

        BroadPhase Phase(params SceneNode[] fixtures)
        {
            var phase = new BroadPhase();
            phase.AddPairAddedHandler((x, y) => added.Add(Name(x, y)));
            phase.AddPairRemovedHandler((x, y) => removed.Add(Name(x, y)));
            foreach (SceneNode fixture in fixtures)
                phase.AddFixture(fixture);
            phase.ProcessBuffers();
            return phase;
        }

        List<string> Pairs(BroadPhase phase)
        {
            var pairs = new List<string>();
            phase.ForEachPair((x, y) => pairs.Add(Name(x, y)));
            pairs.Sort();
            return pairs;
        }

        [Fact]
        public void E8_BroadPhaseReportsExactlyTheOverlappingPairs()
        {
            FixedAgent a = Agent("a", 0, 0), b = Agent("b", 1.5f, 0), c = Agent("c", 10, 0);
            BroadPhase phase = Phase(a, b, c);
            Assert.Equal(new[] { "ab" }, Pairs(phase));
            Assert.Equal(new[] { "ab" }, added);
            Assert.True(phase.TestOverlap(b, a));
            Assert.False(phase.TestOverlap(a, c));

            c.Position = new Vector2(3, 0);
            phase.ProcessBuffers();
            Assert.Equal(new[] { "ab", "bc" }, Pairs(phase));

            phase.QueueMove(b);
            phase.ProcessBuffers();
            Assert.Empty(Pairs(phase));
            Assert.Equal(new[] { "ab", "bc" }, removed.OrderBy(n => n));

            // A second phase filled while the first takes a fixture keeps its own pending fixtures.
            FixedAgent d = Agent("d", 20, 0), e = Agent("e", 21, 0), f = Agent("f", 40, 0);
            var other = new BroadPhase();
            other.AddFixture(d);
            other.AddFixture(e);
            phase.AddFixture(f);
            other.ProcessBuffers();
            Assert.Equal(new[] { "de" }, Pairs(other));
        }

        [Fact]
        public void E8_PairsEndWhenFixturesPartOrThePhaseIsDisposed()
        {
            FixedAgent a = Agent("a", 0, 0), b = Agent("b", 0, 5), c = Agent("c", -1.5f, -1);
            BroadPhase phase = Phase(a, b, c);
            Assert.Equal(new[] { "ac" }, Pairs(phase));

            b.Position = new Vector2(0, 1.5f);
            phase.ProcessBuffers();
            Assert.Equal(new[] { "ab", "ac" }, Pairs(phase));

            b.Position = new Vector2(0, -5);
            phase.ProcessBuffers();
            Assert.Equal(new[] { "ac" }, Pairs(phase));
            Assert.Equal(new[] { "ab" }, removed);

            phase.Dispose();
            Assert.Equal(0, phase.PairCount());
            Assert.Equal(new[] { "ab", "ac" }, removed);
        }

        [Fact]
        public void E8_FilteredFixturesNeverPair()
        {
            FixedAgent a = Agent("a", 0, 0), b = Agent("b", 1, 0);
            var phase = new BroadPhase();
            phase.AddFixture(a);
            phase.AddFixture(b);
            CollisionFilter.Masks[b.Index] = CollisionFlags.None;
            try
            {
                phase.ProcessBuffers();
                Assert.Empty(Pairs(phase));
            }
            finally
            {
                CollisionFilter.Masks[b.Index] = CollisionFlags.All;
            }
        }

        static Path Square()
        {
            return new Path(new[] { new PathBuilder(new[] { new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(1, -1) }) });
        }

        [Fact]
        public void E10_SteeringMovesAndTurnsTheShipAndItsFollower()
        {
            var ship = new SteeredAgent(Square());
            var follower = new Follower(ship);

            ship.AddSteering(new Vector2(0, 1), new Vector2(0, 1));
            ship.Integrate();
            Assert.Equal(0f, ship.Position.X, 4);
            Assert.Equal(1f / (float)Math.Sqrt(2), ship.Position.Y, 4);
            Assert.Equal(ship.Position, follower.Position);
            Assert.Equal(ship.Position, follower.Bounds.Center);

            ship.AddSteering(new Vector2(1, 0), new Vector2(0, 1));
            ship.Integrate();
            Assert.True(ship.SpaceOffset.Y < 0);
            Assert.Equal(-ship.MaxTurn, ship.Motion.Angle);

            var pushed = new SteeredAgent(Square()) { Position = new Vector2(3, 4) };
            pushed.AddOffset(new Vector2(1, 0));
            Assert.Equal(new Vector2(4, 4), pushed.Position);
            pushed.AddScaledStep(new Vector2(2, 0));
            Assert.Equal(new Vector2(2 / pushed.Radius, 0), pushed.Motion.Offset);
        }

        sealed class Part : SceneNode
        {
            Vector2 position;
            public readonly List<SceneNode> Contacts = new List<SceneNode>();

            public Part(float x, float y)
            {
                position = new Vector2(x, y);
                ZoomLevel = new Scalar { Value = 1f };
            }

            public override AABox2 Bounds { get { return new AABox2(position.X, position.Y, ZoomLevel.Value); } }
            public override AffineMatrix Appearance { get { return AffineMatrix.Identity; } }
            public override AffineMatrix Space { set { } }
            public override Vector2 Position { get { return position; } set { position = value; RaiseDestroyed(); } }
            public override Vector2 Offset { get { return Vector2.Zero; } }

            public override Action<SceneNode> FilterHandler(SceneNode to, Action<SceneNode> b)
            {
                return self => Contacts.Add(to);
            }
        }

        [Fact]
        public void E10_BodyLinksItsCollidingNodesUntilTheyPart()
        {
            var dispatcher = new PhasedDispatcher();
            Body body = new Body(dispatcher), other = new Body(dispatcher);
            dispatcher.ApplyPending();
            Part hull = new Part(0, 0), pad = new Part(1.5f, 0), stranger = new Part(0.5f, 0);
            body.Attach(hull);
            body.Attach(pad);
            other.Attach(stranger);

            dispatcher.FlushPhase(PhasedDispatcher.Phase.PostRender);
            Assert.Equal(new SceneNode[] { pad }, hull.Contacts);
            Assert.Equal(new SceneNode[] { hull }, pad.Contacts);
            Assert.Empty(stranger.Contacts);

            pad.Position = new Vector2(5, 0);
            dispatcher.FlushPhase(PhasedDispatcher.Phase.PostRender);
            Assert.Single(hull.Contacts);
        }
    }
}
