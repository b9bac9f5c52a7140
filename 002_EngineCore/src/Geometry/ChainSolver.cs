using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class ChainSolver
    {
        #region VARIABLES
        // Center of mass
        Vector3 centerOfMass;

        // Angular velocity integration
        float I;
        float wDecayFactor = 0.9f;

        // Velocity integration
        float vDecayFactor = 0.99f;

        BodyState iv;

        // Input
        Particle[] pInput;
        float M;
        #endregion

        #region CONSTRUCTORS
        public ChainSolver(Particle[] pts)
        {
            iv.tf = Matrix.Identity;
            // Keeps the caller's array itself, so Recalculate writes its offsets into those same
            // particles.
            pInput = pts;
            Recalculate();
        }

        public ChainSolver(Vector3[] pts, float mass)
        {
            iv.tf = Matrix.Identity;
            pInput = Particle.CreateParticles(pts, mass);
            Recalculate();
        }
        #endregion

        #region DATACONTROL
        public BodyState Pose
        {
            get { return iv; }
            set { iv = value; }
        }

        public Matrix Transform
        {
            get { return iv.tf; }
            set { iv.tf = value; }
        }

        public float TotalMass
        {
            get { return M; }
        }

        public void Recalculate()
        {
            // Computing mass and center of mass
            centerOfMass = Vector3.Zero;
            M = 0;
            for (int i = 0; i < pInput.Length; i++)
            {
                M += pInput[i].Mass;
                centerOfMass += pInput[i].Position * pInput[i].Mass;
            }
            if (M != 0)
                centerOfMass /= M;

            for (int i = 0; i < pInput.Length; i++)
            {
                // Velocity is reused to hold each particle's offset from the center of mass, which
                // the inertia loop below reads.
                pInput[i].Velocity = pInput[i].Position - centerOfMass;
            }

            // Computing the rotational inertia
            I = 0;
            for (int i = 0; i < pInput.Length; i++)
            {
                // Sums m·|r|² about the center: masses of 1 at (0,0,0) and (2,0,0) give M 2,
                // center (1,0,0), offsets of ±1 and I 2.
                I += pInput[i].Mass * pInput[i].Velocity.LengthSquared();
            }
        }
        #endregion

        #region VelocityM
        public void Move(Vector3 dv)
        {
            iv = MoveFrom(dv, iv);
        }

        public BodyState MoveFrom(Vector3 dv, BodyState pos)
        {
            if (Vector3Math.IsZero(ref dv))
                return pos;

            BodyState _iv = pos;
            float l = dv.Length();
            // The velocity change is impulse over mass, so dv (4,0,0) with M 2 adds (2,0,0) to v.
            dv *= 1 / M;
            _iv.v = _iv.v + dv;
            return _iv;
        }

        public void Rotate(Vector3 dv, Vector3 p)
        {
            iv = RotateFrom(dv, p, iv);
        }

        public BodyState RotateFrom(Vector3 dv, Vector3 p, BodyState pos)
        {
            if (Vector3Math.IsZero(ref dv))
                return pos;

            BodyState _iv = pos;

            // h is the lever arm from the center to p. h × dv gives the rotation axis, and the
            // angle is |h × dv| / I. The product is zero when, for example, p is the center, and
            // then no rotation is applied.
            Vector3 h = (p - centerOfMass);
            Vector3 axis;
            Vector3.Cross(ref h, ref dv, out axis);
            float l2 = axis.LengthSquared();
            if (l2 != 0)
            {
                Vector3 im = Vector3.Multiply(axis, 1f / I);
                float l = im.Length();

                Quaternion dq = Quaternion.CreateFromAxisAngle(Vector3.Normalize(axis), l);

                // A nonzero stored angle is combined with the increment as quaternions, then split
                // back into an axis and an angle.
                if (pos.qr != 0)
                {
                    Quaternion q = Quaternion.CreateFromAxisAngle(pos.q, pos.qr);
                    Quaternion Q = Quaternion.Concatenate(q, dq);
                    AxisAngleHelper.ToAxisAngle(ref Q, out _iv.q, out _iv.qr);
                }
                else
                    AxisAngleHelper.ToAxisAngle(ref dq, out _iv.q, out _iv.qr);
            }

            float l3 = dv.Length();
            if (l3 > 0)
            {
                if (Vector3Math.IsZero(ref h))
                    h = dv;
                h.Normalize();
                dv.Normalize();
                float w;
                // w is the cosine between h and dv, so only the part of the impulse along h
                // becomes velocity. A push at right angles to h only spins the body, and at the
                // center h becomes dv, so w is 1.
                Vector3.Dot(ref h, ref dv, out w);

                l3 *= w;
                h *= l3 / M;
                Vector3 tdv;
                // TransformNormal applies the pose's rotation and scale to the velocity change,
                // but not its translation.
                Vector3.TransformNormal(ref h, ref _iv.tf, out tdv);
                _iv.v = _iv.v + tdv;
            }
            return _iv;
        }
        #endregion

        #region SUPPLEMENTAL
        public Vector3 Momentum
        {
            get
            {
                Vector3 hv = iv.v;
                hv *= M;
                return hv;
            }
            set
            {
                Vector3 v = value;
                v *= 1 / M;
                iv.v = v;
            }
        }

        public float AngularMomentum
        {
            get { return iv.qr * I; }
            set { iv.qr = value / I; }
        }
        #endregion

        #region UTILITY
        public void Damp()
        {
            iv.Decay(vDecayFactor, wDecayFactor);
        }

        public void Step()
        {
            iv.Step();
        }
        #endregion
    }
}
