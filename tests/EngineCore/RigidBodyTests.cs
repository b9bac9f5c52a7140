using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E20: rigid-body helper.
    public class RigidBodyTests
    {
        // Four unit masses around the origin: total mass 4, inertia 4.
        static ChainSolver Cross() => new ChainSolver(new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ }, 1f);

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void PushAndSpinMoveAndTurnTheBodyEachStep()
        {
            ChainSolver body = Cross();
            body.Move(new Vector3(8, 0, 0));
            body.Rotate(new Vector3(0, 0, 4), Vector3.UnitX);
            body.Step();
            Matrix expected = Matrix.CreateFromAxisAngle(-Vector3.UnitY, 1f) * Matrix.CreateTranslation(2, 0, 0);
            AssertNear(expected.Translation, body.Transform.Translation);
            AssertNear(expected.Right, body.Transform.Right);
            AssertNear(expected.Backward, body.Transform.Backward);

            // The inertia weighs each point by its mass, about the centre of mass: a cross of mass-2 points turns
            // half as far, one moved off the origin as far.
            var heavy = new ChainSolver(new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ }, 2f);
            var moved = new ChainSolver(new[] { new Vector3(3, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 1), new Vector3(2, 0, -1) }, 1f);
            heavy.Rotate(new Vector3(0, 0, 4), Vector3.UnitX);
            moved.Rotate(new Vector3(0, 0, 4), new Vector3(3, 0, 0));
            Assert.Equal(0.5f, heavy.Pose.qr, 4);
            Assert.Equal(1f, moved.Pose.qr, 4);
        }

        [Fact]
        public void SpinsAboutOneAxisAddUpAndAPushAlongTheArmOrAtTheCentreOnlyMoves()
        {
            ChainSolver body = Cross();
            body.Rotate(new Vector3(0, 0, 4), Vector3.UnitX);
            body.Rotate(new Vector3(0, 0, 2), Vector3.UnitX);
            Assert.Equal(1.5f, body.Pose.qr, 4);
            Assert.Equal(6f, body.AngularMomentum, 3);
            body.Rotate(new Vector3(4, 0, 0), Vector3.UnitX);
            AssertNear(Vector3.UnitX, body.Pose.v);
            body.Rotate(new Vector3(4, 0, 0), Vector3.Zero);
            AssertNear(2 * Vector3.UnitX, body.Pose.v);
            Assert.Equal(1.5f, body.Pose.qr, 4);
        }

        [Fact]
        public void MotionMovesByVelocityTimesTimeAndKeepsItsVelocity()
        {
            var motion = new Motion { Velocity = new Vector3(2, 0, 0) };
            motion.Integrate(0.5f);
            motion.Integrate(0.5f);
            Assert.Equal(new Vector3(2, 0, 0), motion.Position);
            Assert.Equal(new Vector3(2, 0, 0), motion.Velocity);
        }
    }
}
