using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E6, E7, E9: the loose quadtree with its frustum query, the AABB quadtree, and scene culling.
    // ActorScene and SpatialIndex<T> are static per T: the tests that use them stay in this class (run one at a time).
    public class SpatialTests
    {
        sealed class Probe { }

        // A camera 50 above (x, z), looking straight down: it sees about 20 around that point.
        static BoundingFrustum LookDownAt(float x, float z)
        {
            Matrix view = Matrix.CreateLookAt(new Vector3(x, 50, z), new Vector3(x, 0, z), Vector3.UnitX);
            return new BoundingFrustum(view * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 1f, 100f));
        }

        static void InitializeIndex(ushort nodeCapacity)
        {
            AABox2 bounds = AABox2.FromCenterAndExtents(Vector2.Zero, 50f);
            SpatialIndex<Probe>.Initialize(nodeCapacity, 16, ref bounds, 2, 5f);
        }

        static ushort[] Query(BoundingFrustum frustum)
        {
            var results = new ushort[16];
            int count = 0;
            SpatialIndex<Probe>.Query(ref frustum, results, ref count);
            return results.Take(count).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void E6_FrustumQueryFindsTheItemsInTheCellsItReaches()
        {
            InitializeIndex(20);
            var a = new BoundingSphere(new Vector3(-25, 0, 25), 1f);
            var b = new BoundingSphere(new Vector3(25, 0, -25), 1f);
            ushort idA = SpatialIndex<Probe>.Add(new Probe(), ref a);
            ushort idB = SpatialIndex<Probe>.Add(new Probe(), ref b);
            BoundingFrustum frustum = LookDownAt(-25, 25);

            Assert.Equal(new[] { idA }, Query(frustum));

            b.Center = new Vector3(-20, 0, 20);
            SpatialIndex<Probe>.Update(idB, ref b);
            Assert.Equal(new[] { idA, idB }, Query(frustum));

            SpatialIndex<Probe>.Remove(idA);
            Assert.Equal(new[] { idB }, Query(frustum));
            Assert.Single(SpatialIndex<Probe>.AllItems());
        }

        [Fact]
        public void E6_EmptiedCellsAreReleased()
        {
            // A corner item sits three cells deep: root and three cells fill the pool of four.
            InitializeIndex(4);
            var corner = new BoundingSphere(new Vector3(-40, 0, 40), 1f);
            for (int i = 0; i < 10; i++)
                SpatialIndex<Probe>.Remove(SpatialIndex<Probe>.Add(new Probe(), ref corner));
            ushort id = SpatialIndex<Probe>.Add(new Probe(), ref corner);

            Assert.Equal(new[] { id }, Query(LookDownAt(-40, 40)));
            Assert.Empty(Query(LookDownAt(40, -40)));
        }

        static List<ushort> CellsBelow(ushort node)
        {
            var cells = new List<ushort>();
            var walk = new SpatialIndex<Probe>.ItemEnumerator(node);
            while (walk.MoveNext())
                cells.Add(walk.Current);
            return cells;
        }

        [Fact]
        public void E6_CellWalkVisitsEachCellBelowItsStartOnce()
        {
            // Two opposite corner items, each three cells deep: six cells below the root.
            InitializeIndex(20);
            var corner = new BoundingSphere(new Vector3(-40, 0, 40), 1f);
            var opposite = new BoundingSphere(new Vector3(40, 0, -40), 1f);
            SpatialIndex<Probe>.Add(new Probe(), ref corner);
            SpatialIndex<Probe>.Add(new Probe(), ref opposite);

            List<ushort> cells = CellsBelow(SpatialIndex<Probe>.FirstNode);
            Assert.Equal(6, cells.Count);
            Assert.Equal(6, cells.Distinct().Count());
            Assert.Equal(cells.Skip(1).Take(2), CellsBelow(cells[0]));
        }

        static QuadrantSplitter<string, KeyValuePair<string, AABox2>> Tree()
        {
            return new QuadrantSplitter<string, KeyValuePair<string, AABox2>>(AABox2.FromCenterAndExtents(Vector2.Zero, 8f), 1f,
                (KeyValuePair<string, AABox2> entry, out AABox2 box) => { box = entry.Value; return true; },
                entry => entry.Key);
        }

        static KeyValuePair<string, AABox2> Entry(string name, float x, float y)
        {
            return new KeyValuePair<string, AABox2>(name, new AABox2(x, y, 0.5f));
        }

        static List<PrefixTree<AABox2, AABox2, string, KeyValuePair<string, AABox2>>.Node> Nodes(QuadrantSplitter<string, KeyValuePair<string, AABox2>> tree)
        {
            return ((IEnumerable<PrefixTree<AABox2, AABox2, string, KeyValuePair<string, AABox2>>.Node>)tree.Root).ToList();
        }

        [Fact]
        public void E7_QuadtreeKeepsEachBoxInTheSmallestCellHoldingIt()
        {
            var tree = Tree();
            tree.Add(Entry("centre", 0, 0));
            tree.Add(Entry("upper-left", -5, 5));
            tree.Add(Entry("lower-left", -5, -5));
            tree.Add(Entry("lower-right", 5, -5));

            var nodes = Nodes(tree);
            Assert.Equal(nodes.Count, nodes.Distinct().Count());
            Assert.Equal(new[] { "centre", "lower-left", "lower-right", "upper-left" }, nodes.SelectMany(n => n.EntryValues).Select(e => e.Key).OrderBy(k => k));
            Assert.Equal(new[] { "centre" }, tree.Root.EntryValues.Select(e => e.Key));
            Assert.All(nodes, n => Assert.All(n.EntryValues, e => Assert.True(n.Key.Contains(e.Value))));
        }

        [Fact]
        public void E7_MovedAndRemovedEntriesLeaveTheirCells()
        {
            var tree = Tree();
            tree.Add(Entry("centre", 0, 0));
            tree.Add(Entry("ship", -5, 5));
            int before = Nodes(tree).Count;

            tree.Replace(Entry("ship", 5, -5));
            var nodes = Nodes(tree);
            Assert.Equal(before, nodes.Count);
            var holder = nodes.Single(n => n.EntryValues.Any(e => e.Key == "ship"));
            Assert.True(holder.Key.Contains(new Vector2(5, -5)));

            tree.Remove(Entry("ship", 5, -5));
            Assert.Same(tree.Root, Assert.Single(Nodes(tree)));
        }

        [Fact]
        public void E7_ChildNodesAreTheCellsThatExist()
        {
            var tree = Tree();
            tree.Add(Entry("ship", -5, 5));

            Assert.Single(tree.Root.ChildNodes);
            Assert.Empty(Nodes(tree).Single(n => n.EntryValues.Any()).ChildNodes);
        }

        sealed class FrustumEmitter : Emitter
        {
            public BoundingFrustum Frustum;
            public readonly List<Actor> Shown = new List<Actor>();

            public override bool IsActive() { return true; }
            public override bool Intersects(ref BoundingSphere sphere) { return Frustum.Intersects(sphere); }
            public override void Add(SpatialElement element, float radius) { }
            public override void Remove(SpatialElement element) { }
            public override bool TryAccept(IProducer producer) { return true; }
            public override void Add(IProducer producer) { Shown.Add((Actor)producer); }
            public override void Remove(IProducer producer) { Shown.Remove((Actor)producer); }
            public override IEnumerable<ushort> Indices() { return Shown.Select(a => a.Priority).ToList(); }
        }

        static Actor Place(ActorScene scene, float x, float z, bool alwaysVisible)
        {
            Matrix at = Matrix.CreateTranslation(x, 0, z);
            var actor = new Actor(at, new FixedCollider(null, ref at, true) { IsVisible = alwaysVisible });
            scene.ActivateActor(actor);
            return actor;
        }

        [Fact]
        public void E9_CullingShowsTheActorsInsideTheFrustum()
        {
            var scene = new ActorScene();
            Actor near = Place(scene, -25, 25, false), beside = Place(scene, -20, 30, false), far = Place(scene, 25, -25, false);
            scene.SignalWaitHandles();
            var emitter = new FrustumEmitter { Frustum = LookDownAt(-25, 25) };
            BoundingFrustum frustum = emitter.Frustum;

            scene.CullActors(emitter, ref frustum);
            Assert.Equal(new[] { near, beside }, emitter.Shown);

            emitter.Frustum = frustum = LookDownAt(25, -25);
            scene.CullActors(emitter, ref frustum);
            Assert.Equal(new[] { far }, emitter.Shown);
        }

        [Fact]
        public void E9_AlwaysVisibleColliderPassesCullingAnywhere()
        {
            var scene = new ActorScene();
            Actor sky = Place(scene, 1000, 1000, true);
            scene.SignalWaitHandles();
            var emitter = new FrustumEmitter { Frustum = LookDownAt(-25, 25) };
            BoundingFrustum frustum = emitter.Frustum;

            scene.CullActors(emitter, ref frustum);
            Assert.Equal(new[] { sky }, emitter.Shown);
        }

        [Fact]
        public void E9_ActorActivatedAgainBeforeItsUpdateStillMoves()
        {
            var scene = new ActorScene();
            var actor = new Actor(Matrix.CreateTranslation(5, 0, 0));
            scene.ActivateActor(actor);
            scene.DeactivateActor(actor);
            scene.ActivateActor(actor);
            scene.SignalWaitHandles();
            Assert.Equal(new Vector3(5, 0, 0), actor.WorldTransform.Translation);
        }

        [Fact]
        public void E9_CompletionCallbacksRunForAnActorWithoutAShape()
        {
            var actor = new Actor(Matrix.Identity);
            int runs = 0;
            Action<Actor> count = a => runs++;
            actor.AddCompletionCallback(count);
            try
            {
                Actor.InvokeCompletionCallbacks();
            }
            finally
            {
                actor.RemoveCompletionCallback(count);
            }
            Assert.Equal(1, runs);
        }
    }
}
