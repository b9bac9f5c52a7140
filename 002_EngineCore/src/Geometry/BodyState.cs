using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// The pose and motion of a rigid body: pose tf, velocity v, and a turn of qr radians a step about the axis q.
    /// </summary>
    public struct BodyState
    {
        public Matrix tf;
        public Vector3 v;
        public Vector3 q;
        public float qr;

        public void Decay(float linear, float angular)
        {
            v *= linear;
            qr *= angular;
        }

        /// <summary>
        /// Advances the pose one step: turns it in place, then moves it by the velocity.
        /// </summary>
        public void Step()
        {
            Vector3 position = tf.Translation;
            if (qr != 0f && q != Vector3.Zero)
            {
                Matrix rotation = Matrix.CreateFromAxisAngle(Vector3.Normalize(q), qr);
                tf.Translation = Vector3.Zero;
                tf = tf * rotation;
            }
            tf.Translation = position + v;
        }
    }

    public static class AxisAngleHelper
    {
        /// <summary>
        /// Splits a rotation into a unit axis and an angle in radians; no rotation gives a zero axis.
        /// </summary>
        public static void ToAxisAngle(ref Quaternion rotation, out Vector3 axis, out float angle)
        {
            Quaternion n = Quaternion.Normalize(rotation);
            float w = MathHelper.Clamp(n.W, -1f, 1f);
            angle = 2f * (float)Math.Acos(w);
            float s = (float)Math.Sqrt(1f - w * w);
            if (s < 1e-6f)
            {
                axis = Vector3.Zero;
                return;
            }
            axis = new Vector3(n.X / s, n.Y / s, n.Z / s);
        }
    }
}
