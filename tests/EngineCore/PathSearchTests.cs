using System;
using System.Collections.Generic;
using Geometry;
using Xunit;

namespace Tests.EngineCore
{
    // E2: A* over a 3x3 grid of cells 0..8 (cell = row * 3 + column); blocked cells cost "Enabled" ranges.
    public class PathSearchTests
    {
        readonly HashSet<int> blocked = new HashSet<int>();
        readonly Dictionary<int, int> expanded = new Dictionary<int, int>();

        PathFinder<int, int> Finder(int goal)
        {
            return new PathFinder<int, int>(
                cell => cell,
                cell =>
                {
                    expanded[cell] = expanded.TryGetValue(cell, out int n) ? n + 1 : 1;
                    var next = new List<int>();
                    if (cell % 3 > 0) next.Add(cell - 1);
                    if (cell % 3 < 2) next.Add(cell + 1);
                    if (cell >= 3) next.Add(cell - 3);
                    if (cell < 6) next.Add(cell + 3);
                    return next;
                },
                (costs, from, to) => new Geometry.Range
                {
                    Min = costs.Min + 1,
                    Max = Math.Abs(to % 3 - goal % 3) + Math.Abs(to / 3 - goal / 3),
                    Enabled = blocked.Contains(to),
                },
                cell => cell == goal,
                EqualityComparer<int>.Default);
        }

        [Fact]
        public void E2_PathGoesAroundTheWall()
        {
            blocked.UnionWith(new[] { 1, 4 });
            var finder = Finder(2);

            Assert.True(finder.SearchFrom(0, 100, 0f));
            Assert.Equal(new[] { 0, 3, 6, 7, 8, 5, 2 }, finder.GetPath());
        }

        [Fact]
        public void E2_ASecondSearchOnTheSameFinderStartsAfresh()
        {
            blocked.UnionWith(new[] { 1, 4 });
            var finder = Finder(2);
            finder.SearchFrom(0, 100, 0f);

            Assert.True(finder.SearchFrom(0, 100, 0f));
            Assert.Equal(new[] { 0, 3, 6, 7, 8, 5, 2 }, finder.GetPath());
        }

        [Fact]
        public void E2_UnreachableGoalGivesNoPathAndNoCellIsExpandedTwice()
        {
            blocked.UnionWith(new[] { 5, 7 });
            var finder = Finder(8);

            Assert.False(finder.SearchFrom(0, 100, 0f));
            Assert.False(finder.GoalReached());
            Assert.Null(finder.GetPath());
            Assert.Equal(6, expanded.Count);
            Assert.All(expanded.Values, n => Assert.Equal(1, n));
        }
    }
}
