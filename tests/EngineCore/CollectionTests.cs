using System;
using System.Linq;
using Geometry;
using Xunit;

namespace Tests.EngineCore
{
    // E15: collections, pools, ids.
    public class CollectionTests
    {
        sealed class Slot : IShortIndexed
        {
            public ushort Index { get; private set; } = ushort.MaxValue;
            public void SetIndex(ushort a) { Index = a; }
        }

        static int[] Sorted(ObjectSet<int> set) => set.ToArray().OrderBy(x => x).ToArray();

        [Fact]
        public void ObjectSetsCombineLikeSets()
        {
            var a = new ObjectSet<int>(new[] { 1, 2, 3 });
            var b = new ObjectSet<int>(new[] { 2, 3, 4 });
            Assert.Equal(new[] { 1, 2, 3, 4 }, Sorted(ObjectSet<int>.Union(a, b)));
            Assert.Equal(new[] { 2, 3 }, Sorted(ObjectSet<int>.Intersect(a, b)));
            Assert.Equal(new[] { 1 }, Sorted(ObjectSet<int>.Difference(a, b)));
            Assert.Equal(new[] { 1, 4 }, Sorted(ObjectSet<int>.SymmetricDifference(a, b)));
            Assert.True(ObjectSet<int>.IsProperSubset(new ObjectSet<int>(new[] { 2, 3 }), a));
            Assert.False(ObjectSet<int>.IsProperSubset(a, a));
            Assert.True(ObjectSet<int>.IsSuperset(a, a));
            Assert.True(a.Equals(new ObjectSet<int>(new[] { 3, 2, 1 })));
        }

        [Fact]
        public void RingBufferKeepsTheNewestItems()
        {
            var ring = new RingBuffer<int>(3);
            for (int i = 1; i <= 5; i++) ring.Add(i);
            Assert.Equal(3, ring.Count());
            Assert.Equal(new[] { 5, 4, 3 }, Enumerable.Range(0, 3).Select(ring.GetFromNewest));
            Assert.Equal(new[] { 3, 4, 5 }, Enumerable.Range(0, 3).Select(ring.GetFromOldest));
            Assert.ThrowsAny<Exception>(() => ring.ValidateTrimLength(4));
        }

        [Fact]
        public void HandleTableReusesAReleasedHandleAndKeepsActiveHandlesDense()
        {
            var table = new ManagedHandleTable<Slot>(4);
            Slot a = new Slot(), b = new Slot(), c = new Slot(), d = new Slot();
            table.Attach(a);
            table.Attach(b);
            table.Attach(c);
            table.Detach(a);
            Assert.Equal(ushort.MaxValue, a.Index);
            Assert.Equal(new ushort[] { 2, 1 }, table.ActiveHandles.Take(table.Count));
            Assert.Equal(0, table.Attach(d));
            Assert.Same(d, table.Get(d.Index));
        }

        [Fact]
        public void PoolHandsOutFreedIdsFirstAndClearingPoolDropsTheItem()
        {
            var pool = new ClearingPool<string>(3);
            ushort a = pool.Add("a"), b = pool.Add("b");
            pool.Release(a);
            Assert.Null(pool.Get(a));
            Assert.Equal(a, pool.Add("c"));
            Assert.Equal("b", pool.Get(b));
        }

        [Fact]
        public void IdsAreDistinctAndEmptyIdsAreRefused()
        {
            UniqueId2<Slot> first = UniqueId2<Slot>.Next(), second = UniqueId2<Slot>.Next();
            Assert.True(first.CompareTo(second) < 0);
            Assert.False(UniqueId2<Slot>.Empty.HasValue);
            Assert.Throws<InvalidOperationException>(() => UniqueId2<Slot>.Empty.ErrorChecking());
            Guid guid = Guid.NewGuid();
            Assert.True(UniqueId<Slot>.FromGuid(guid).Equals(new UniqueId<Slot>(guid.ToString())));
            Assert.False(new UniqueId<Slot>().Equals(new UniqueId<Slot>()));
            Assert.Throws<InvalidOperationException>(() => new UniqueId<Slot>(Guid.Empty).ThrowIfEmpty());
        }

        [Fact]
        public void FiltersMatchWhenEachSideIncludesTheOtherAndExcludesNoneOfIt()
        {
            var ship = new QueryFilter<Slot>(0b011, 0b100, 0);
            var pad = new QueryFilter<Slot>(0b100, 0b001, 0);
            var rock = new QueryFilter<Slot>(0b100, 0b001, 0b010);
            Assert.True(ship.Matches(pad));
            Assert.False(ship.Matches(rock));
            Assert.False(pad.Matches(pad));
        }
    }
}
