using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E1, E3, E4, E5: hull, 2D primitives, 2D affine transforms, 3D math.
    public class GeometryTests
    {
        static void Near(float expected, float actual) { Assert.Equal(expected, actual, 3); }

        static void Near(Vector2 expected, Vector2 actual) { Near(expected.X, actual.X); Near(expected.Y, actual.Y); }

        static void Near(Vector3 expected, Vector3 actual) { Near(expected.X, actual.X); Near(expected.Y, actual.Y); Near(expected.Z, actual.Z); }

        static Polygon Square(float x, float y, float half)
        {
            return new Polygon(new[] { new Vector2(x + half, y + half), new Vector2(x - half, y + half), new Vector2(x - half, y - half), new Vector2(x + half, y - half) });
        }

        [Fact]
        public void E1_HullOfSquareDropsInnerAndDuplicatePointsCounterClockwise()
        {
            var points = new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, 1), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 2) };
            var hull = new HullBuilder(points).Hull();

            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 2), new Vector2(2, 0), new Vector2(2, 2) }, hull.OrderBy(p => p.X).ThenBy(p => p.Y));
            float area = 0;
            for (int i = 0; i < hull.Count; i++)
                area += hull[i].X * hull[(i + 1) % hull.Count].Y - hull[(i + 1) % hull.Count].X * hull[i].Y;
            Assert.True(area > 0);
        }

        [Fact]
        public void E1_PointAddedAfterwardsRebuildsTheHull()
        {
            Assert.Empty(new HullBuilder().Hull());
            var builder = new HullBuilder(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 2) });
            Assert.Equal(3, builder.Hull().Count);

            builder.AddPoint(new Vector2(3, 3));
            Assert.Contains(new Vector2(3, 3), builder.Hull());
            Assert.Equal(4, builder.Hull().Count);
        }

        [Fact]
        public void E3_IntersectionTestsOfBoxesCirclesSegmentsAndPolygons()
        {
            AABox2 box = AABox2.FromMinMax(new Vector2(0, 0), new Vector2(4, 2));
            Assert.True(Intersection.Intersects(box, new BoundingCircle(new Vector2(5, 1), 1.5f)));
            Assert.False(Intersection.Intersects(box, new BoundingCircle(new Vector2(5, 4), 1.5f)));
            Assert.False(Intersection.Intersects(AABox2.FromMinMax(new Vector2(-0.1f, -0.1f), new Vector2(0.1f, 0.1f)), new BoundingCircle(new Vector2(1.5f, 1.5f), 1.6f)));

            Segment segment = Segment.FromPoints(new Vector2(0, 0), new Vector2(2, 0));
            Assert.Equal(new Vector2(1, 0), segment.ClosestPoint(new Vector2(1, 3)));
            Vector2 a = new Vector2(0, 0), b = new Vector2(2, 2), c = new Vector2(0, 2), d = new Vector2(2, 0), e = new Vector2(3, 3);
            Assert.True(Intersection.SegmentsIntersect(ref a, ref b, ref c, ref d));
            Assert.False(Intersection.SegmentsIntersect(ref c, ref d, ref b, ref e));

            Assert.True(Square(0, 0, 1).Intersects(Square(1.5f, 0.5f, 1)));
            Assert.False(Square(0, 0, 1).Intersects(Square(3, 0, 1)));
        }

        [Fact]
        public void E3_PolygonOverlapFindsTheExtremeVertexOfAnyConvexPolygon()
        {
            var triangle = new Polygon(new[] { new Vector2(-3, -1), new Vector2(3, -2), new Vector2(1, 2) });
            var quad = new Polygon(new[] { new Vector2(-4, -1), new Vector2(3, -1), new Vector2(-1, 3), new Vector2(-3, 1) });
            Assert.True(triangle.Intersects(quad));
            Assert.True(quad.Intersects(triangle));
        }

        [Fact]
        public void E3_PolygonEdgeCentreWrapsToTheFirstVertex()
        {
            Polygon square = Square(0, 0, 1);
            Assert.Equal(new Vector2(0, 1), square.GetEdgeCenter(0));
            Assert.Equal(new Vector2(1, 0), square.GetEdgeCenter(3));
        }

        [Fact]
        public void E3_SegmentAgainstRectangle()
        {
            var rect = new FloatRect { X = 10, Y = 20, Width = 4, Height = 2 };
            Vector2 inA = new Vector2(11, 21), inB = new Vector2(13, 21.5f), outA = new Vector2(0, 0), outB = new Vector2(5, 5), across = new Vector2(12, 30);
            Assert.True(Intersection.SegmentIntersectsRect(ref inA, ref inB, ref rect));
            Assert.True(Intersection.SegmentIntersectsRect(ref inA, ref across, ref rect));
            Assert.False(Intersection.SegmentIntersectsRect(ref outA, ref outB, ref rect));
        }

        [Fact]
        public void E3_InterceptPointOfAMovingTarget()
        {
            // A target at (20,-15) moving up at 3 is met at (20,0) by a shot of speed 4 from the origin.
            Vector2 origin = Vector2.Zero, target = new Vector2(20, -15), velocity = new Vector2(0, 3);
            Near(new Vector2(20, 0), VectorMath.SolveIntersection(ref origin, 4, ref target, ref velocity));
        }

        [Fact]
        public void E3_ScalarRangeAndAngleHelpers()
        {
            Assert.True(ScalarMath.IsCloserThan(10f, 10.5f, 1f));
            Assert.False(ScalarMath.IsCloserThan(10f, 12f, 1f));
            Assert.Equal(3f, ScalarMath.MoveTowards(2f, 3f, 5f));
            var range = new FloatRange(2, 8);
            Assert.Equal(8f, range.Clamp(10));
            Assert.Equal(FloatRange.BoundingType.Under, range.Locate(1));
            Assert.True(AngleMath.AreAnglesEqual(-90, 270));
            Assert.False(FiniteChecks.IsFinite(new Vector2(1, float.NaN)));
        }

        [Fact]
        public void E4_AffineTransformsMoveAndTurnPoints()
        {
            AffineMatrix m;
            MatrixMath2D.CreateTranslationAndRotation(out m, new Vector2(3, 4), MathHelper.PiOver2);
            Near(new Vector2(3, 5), m.Transform(new Vector2(1, 0)));

            Matrix xna;
            MatrixHelper2.FromMatrix3x2(ref m, out xna);
            Near(Vector2.Transform(new Vector2(2, 1), xna), m.Transform(new Vector2(2, 1)));
            AffineMatrix back;
            MatrixHelper2.ToMatrix3x2(ref xna, out back);
            Near(new Vector2(3, 4), back.GetTranslation());

            var transform = new Transform2D(new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), MathHelper.PiOver2);
            transform.Advance(1f, 1f);
            Near(new Vector2(2, 0), transform.GetPosition());
            Near(new Vector2(0, 1), transform.GetDirection());
        }

        [Fact]
        public void E4_WrapPositionKeepsTheTranslationInsideTheBounds()
        {
            AffineMatrix m;
            MatrixMath2D.CreateTranslation(out m, -3, 25);
            MatrixMath2D.WrapPosition(ref m, AABox2.FromMinMax(new Vector2(0, 0), new Vector2(10, 10)));
            Near(new Vector2(7, 5), m.GetTranslation());
        }

        [Fact]
        public void E5_QuaternionSlerpAndRaysAgainstPlanes()
        {
            var quarter = new Quaternion2(Vector3.UnitZ, MathHelper.PiOver2);
            Quaternion2 half = Quaternion2.Slerp(Quaternion2.Identity, quarter, 0.5f);
            Quaternion expected = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.PiOver4);
            Near(expected.Z, half.Z);
            Near(expected.W, half.W);

            var ray = new Ray3D(new Vector3(1, 2, 0), new Vector3(1, 2, 10));
            Vector3 hit;
            var plane2 = new Plane2(Vector3.UnitZ, 5f);
            Assert.True(ray.IntersectPlane(ref plane2, out hit));
            Near(new Vector3(1, 2, 5), hit);
            var plane = new Plane(Vector3.UnitZ, -5f);
            Assert.True(ray.IntersectPlane(ref plane, out hit));
            Near(new Vector3(1, 2, 5), hit);

            Vector3 x = Vector3.UnitX, y = Vector3.UnitY;
            Near(Vector3.UnitZ, Vector3Math.Cross(ref x, ref y));
            Near(MathHelper.Pi, AngleConverter.ToRadians(180f));
            Assert.Equal(0f, VectorHelper.AngleBetween(new Vector2(1, 4), new Vector2(2, 8)));

            Matrix projection;
            MatrixHelper2.CreatePerspectiveFieldOfView(out projection, MathHelper.PiOver2, 1f, 100f, 1f);
            Near(10f, Vector4.Transform(new Vector3(0, 0, -10), projection).W);
        }

        [Fact]
        public void E5_RandomPointsCoverTheWholeSphere()
        {
            var random = new Random(1);
            Vector3[] points = Enumerable.Range(0, 1000).Select(i => Vector3Math.RandomOnSphere(random)).ToArray();
            Assert.All(points, p => Near(1f, p.Length()));
            Assert.InRange(points.Count(p => p.Z > 0.9f), 30, 70);
        }

        [Fact]
        public void E5_RayFromSegmentLiesInItsPlane()
        {
            Ray3D ray = Ray3D.FromRay2D(Segment.FromPoints(new Vector2(1, 1), new Vector2(3, 1)), 3f);
            Assert.Equal(new Vector3(1, 1, 3), ray.Position);
            Assert.Equal(new Vector3(1, 0, 0), ray.Direction);
            Vector3 point = new Vector3(2, 4, 3), closest;
            ray.ClosestPoint(ref point, out closest);
            Assert.Equal(new Vector3(2, 1, 3), closest);
            float along = 0;
            Assert.Equal(9f, ray.DistanceSquaredTo(ref point, ref along));
        }
    }
}
