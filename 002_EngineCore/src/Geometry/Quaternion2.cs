/*
 * Defines two value types for 3D math on XNA's Vector3. The quaternion is built from an axis and
 * angle and supports the Hamilton product, normalization and spherical interpolation. The plane
 * holds a normal and an offset D, and puts a point p on the plane when Normal·p equals D.
 * Distance, scaled normal and projection all follow that convention.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry {
	public partial struct Quaternion2: IEquatable<Quaternion2> {
		public float W;
		public float X;
		public float Y;
		public float Z;
		/// <summary>
		/// The axis is normalized by dividing by its length c. For example, axis (0,0,2) with angle
		/// π gives e = sin(π/2)/2 = 0.5, so Z = 1 and W ≈ 0. A zero axis makes c zero, and the
		/// components come out non-finite.
		/// </summary>
		public Quaternion2(Vector3 a, float b) {
			float c = (float)Math.Sqrt(a.X * a.X + a.Y * a.Y + a.Z * a.Z);
			float d = 0.5f * b;
			float e = (float)Math.Sin(d) / c;
			X = e * a.X;
			Y = e * a.Y;
			Z = e * a.Z;
			W = (float)Math.Cos(d);
		}

		public Quaternion2(float x, float y, float z, float w) {
			X = x;
			Y = y;
			Z = z;
			W = w;
		}
		public static readonly Quaternion2 Identity = new Quaternion2(0f, 0f, 0f, 1f);
		/// <summary>
		/// Hamilton product, which is not commutative, so a*b and b*a generally differ.
		/// </summary>
		public static Quaternion2 operator *(Quaternion2 a, Quaternion2 b ) {
			var c = new Quaternion2(
			                                              a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
			                                              a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
			                                              a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
			                                              a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z
			);
			return c;
		}
		/// <summary>
		/// An all-zero quaternion makes ls infinite and every component NaN.
		/// </summary>
		public void Normalize() {
			float ls = 1.0f / (float)Math.Sqrt(X * X +
			                                   Y * Y +
			                                   Z * Z +
			                                   W * W);
			X = X * ls;
			Y = Y * ls;
			Z = Z * ls;
			W = W * ls;
		}
		public static Quaternion2 Slerp(Quaternion2 a, Quaternion2 b, float amount) {
			Quaternion2 result = new Quaternion2();
			// 4D dot product of the inputs. Once clamped by the checks below, it is the cosine of
			// the angle between them.
			float cosOmega = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;
			if (Math.Abs(cosOmega) >= 1.0f) {
				result.W = a.W;
				result.X = a.X;
				result.Y = a.Y;
				result.Z = a.Z;

				return result;
			}
			float omega = (float)Math.Acos(cosOmega);
			float sinOmega = (float)Math.Sqrt(1.0f - cosOmega * cosOmega);
			// Near-parallel inputs would divide by a tiny sine, so the two are averaged instead.
			// That result is not renormalized.
			if (Math.Abs(sinOmega) < 0.001f) {
				result.W = a.W * 0.5f + b.W * 0.5f;
				result.X = a.X * 0.5f + b.X * 0.5f;
				result.Y = a.Y * 0.5f + b.Y * 0.5f;
				result.Z = a.Z * 0.5f + b.Z * 0.5f;

				return result;
			}
			// Weights: amount 0 gives A = 1 and B = 0, returning a; amount 1 returns b.
			float A = (float)Math.Sin((1.0f - amount) * omega) / sinOmega;
			float B = (float)Math.Sin((amount * omega)) / sinOmega;
			result.W = a.W * A + b.W * B;
			result.X = a.X * A + b.X * B;
			result.Y = a.Y * A + b.Y * B;
			result.Z = a.Z * A + b.Z * B;

			return result;
		}
		public override string ToString() {
			return X + ", " + Y + ", " + Z + ", " + W;
		}
    }
	public struct Plane2 {
        public Vector3 Normal;
        public Single D;
		/// <summary>
		/// Only the normal is rescaled when its squared length is not exactly 1. D keeps the value
		/// passed in.
		/// </summary>
		public Plane2(Vector3 normal, float d) {
			Normal = normal;
			D = d;
			var b = normal.LengthSquared();
			if (b != 1) {
				Normal.Normalize();
			}
		}
		public Plane2(float a, float b, float c, float d) {
			Normal = new Vector3(a, b, c);
			D = d;
			var e = Normal.LengthSquared();
			if (e != 1f) {
				Normal.Normalize();
			}
		}
		/// <summary>
		/// These object initializers skip the constructors; their normals are already unit length.
		/// </summary>
		public static readonly Plane2 UnitZ = new Plane2() { Normal = new Vector3(0, 0, 1), D = 0 };
		public static readonly Plane2 UnitY = new Plane2() { Normal = new Vector3(0, 1, 0), D = 0 };
		public static readonly Plane2 UnitX = new Plane2() { Normal = new Vector3(1, 0, 0), D = 0 };
		public override bool Equals(object obj) {
			if (obj == null || obj.GetType() != typeof (Plane2)) {
				return false;
			}
			var plane = (Plane2)obj;
			if (Normal == plane.Normal)
				return D == plane.D;
			return false;
		}
		public override int GetHashCode() {
			// Mixes the components with irrational weights into one double before hashing it.
			return (Normal.X + Math.PI * Normal.Y + Math.E * Normal.Z + D / Math.PI).GetHashCode();
		}
		public static bool operator ==(Plane2 a, Plane2 b) {
			if (a.Normal == b.Normal)
				return a.D == b.D;
			return false;
		}
		public static bool operator !=(Plane2 a, Plane2 b) {
			if (a.Normal != b.Normal)
				return true;
			return a.D != b.D;
		}

		/// <summary>
		/// For a unit normal, this is the plane point nearest the origin, since Normal·(Normal*D) =
		/// D.
		/// </summary>
		public Vector3 GetScaledNormal() {
			return new Vector3(Normal.X * D,
								Normal.Y * D,
								Normal.Z * D);
		}
		public Vector3 ToScaledNormal() {
			return new Vector3(Normal.X * D,
								Normal.Y * D,
								Normal.Z * D);
		}
		/// <summary>
		/// Positive on the side the normal points to. For example, UnitZ and point (0,0,3) give 3.
		/// </summary>
		public double SignedDistanceTo(Vector3 point) {
			float dot;
			Vector3.Dot(ref Normal, ref point, out dot);
			return dot - D;
		}
		public double GetAbsoluteOffset(Vector3 point) {
			float dot;
			Vector3.Dot(ref Normal, ref point, out dot);
			return Math.Abs(dot - D);
		}
		/// <summary>
		/// Subtracts the normal times the signed distance. For example, UnitZ maps (1,2,3) to
		/// (1,2,0).
		/// </summary>
		public void Project(ref Vector3 point, out Vector3 result) {
			Vector3 originInPlane = point - (Normal * D);
			float dot;
			Vector3.Dot(ref Normal, ref originInPlane, out dot);
			result = point - (Normal * dot);
		}
		[System.CLSCompliant(false)]
		public void Project(Vector3 point, out Vector3 result) {
			this.Project(ref point, out result);
		}
		public Vector3 Project(Vector3 point) {
			Vector3 result;
			this.Project(ref point, out result);
			return result;
		}
    }
 
}
