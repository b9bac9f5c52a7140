/*
 * Defines two scene nodes for agents in 2D space and a small holder for XML string data.
 * SteeredAgent keeps its pose, linear velocity (Offset) and turn rate (Angle) in a Transform2D. It
 * uses its Path shape's centroid, bounding radius and inertia to scale incoming steps, forces and
 * turn amounts. Most update methods come in pairs: one applies the change to Body and calls
 * RaiseDestroyed, and an overload returns an adjusted Transform2D built from the one passed in and
 * leaves Body alone. Integrate advances Body, clamps speed and turn, and refreshes the cached
 * world centroid. FixedAgent carries only a translation matrix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Geometry
{
	public sealed class SteeredAgent : SceneNode
	{
		/// <summary>
		/// Holds the matrix, the velocity in Offset and the turn rate in Angle; Integrate clamps
		/// these last two against MaxSpeed and MaxTurn.
		/// </summary>
		public Transform2D Body;
		private Path path;
		/// <summary>
		/// Path centroid mapped into world space by Body's matrix; only the constructors and
		/// Integrate recompute it, so it lags behind Space or Position changes until the next
		/// Integrate.
		/// </summary>
		private Vector2 worldCenter;
		/// <summary>
		/// Mass and MaxForce are passed to Body.Advance; MaxSpeed and MaxTurn are the clamps
		/// applied after it.
		/// </summary>
		public float Mass = 1f;
		public float MaxForce = 1f;
		public float MaxSpeed = 1f;
		public float MaxTurn = 0.03f;
		public SteeredAgent(PathBuilder[] builders, ref AffineMatrix space)
		{
			Body.SetMatrix(space);
			path = new Path(builders);
			// Caches the world centroid once the matrix has been set; the order matters because
			// the transform reads Body's matrix.
			Body.GetMatrix().TransformPoint(ref path.Centroid, out worldCenter);
		}
		public SteeredAgent(System.Collections.Generic.ICollection<Vector2> vertices, float width, ref AffineMatrix space)
		{
			Body.SetMatrix(space);
			path = new Path(PathBuilder.CreateFromVertices(vertices, width));
			Body.GetMatrix().TransformPoint(ref path.Centroid, out worldCenter);
		}
		public SteeredAgent(Path shape, ref AffineMatrix space)
		{
			Body.SetMatrix(space);
			path = shape;
			Body.GetMatrix().TransformPoint(ref path.Centroid, out worldCenter);
		}
		public SteeredAgent(Path shape)
		{
			Body.SetMatrix(AffineMatrix.Identity);
			path = shape;
			Body.GetMatrix().TransformPoint(ref path.Centroid, out worldCenter);
		}
		/// <summary>
		/// With a ZoomLevel value the box is a square of that size at the translation; otherwise
		/// the two-argument AABox2 at the translation is used.
		/// </summary>
		public override AABox2 Bounds
		{
			get
			{
				if (ZoomLevel != null)
				{
					float size = ZoomLevel.Value;
					return new AABox2(Body.GetMatrix().OffsetX, Body.GetMatrix().OffsetY, size, size);
				}
				float x = Body.GetMatrix().OffsetX;
				AffineMatrix matrix = Body.GetMatrix();
				return new AABox2(x, matrix.OffsetY);
			}
		}
		public Transform2D Motion
		{
			get
			{
				return Body;
			}
			set
			{
				Body = value;
				// Raises even when the new value equals the old one, unlike the Position setter.
				RaiseDestroyed();
			}
		}
		public override AffineMatrix Appearance
		{
			get
			{
				return Body.GetMatrix();
			}
		}
		public override AffineMatrix Space
		{
			set
			{
				Body.SetMatrix(value);
				RaiseDestroyed();
			}
		}
		public override Vector2 Position
		{
			get
			{
				return Body.GetPosition();
			}
			set
			{
				// Skips the event when the position is unchanged, so repeated writes of the same
				// value stay quiet.
				if (Body.GetPosition() != value)
				{
					Body.SetPosition(value);
					RaiseDestroyed();
				}
			}
		}
		public override Vector2 Offset
		{
			get
			{
				return Body.Offset;
			}
		}
		public Vector2 SpaceOffset
		{
			get
			{
				return Body.GetDirection();
			}
		}
		public Vector2 GetPosition()
		{
			return Body.GetMatrix().GetTranslation();
		}
		public void SetPosition(Vector2 position)
		{
			if (Body.GetPosition() != position)
			{
				Body.SetPosition(position);
				RaiseDestroyed();
			}
		}
		public void SetSpeed(float speed)
		{
			if (Body.Angle != speed)
			{
				Body.Angle = speed;
				RaiseDestroyed();
			}
		}
		public void ApplySpaceVelocity(Vector2 velocity)
		{
			Vector2 oldOffset = Body.Offset;
			Body = ApplySpaceVelocity(velocity, Body);
			if (oldOffset != Body.Offset)
			{
				RaiseDestroyed();
			}
		}
		/// <summary>
		/// TransformNormal applies only the rotation and scale part of Body's matrix, never the
		/// translation. The result replaces Offset rather than adding to it. The overload always
		/// uses Body's matrix, not the matrix of the motion passed in.
		/// </summary>
		public Transform2D ApplySpaceVelocity(Vector2 velocity, Transform2D motion)
		{
			Transform2D result = motion;
			Vector2 transformed;
			Body.GetMatrix().TransformNormal(ref velocity, out transformed);
			result.Offset = transformed;
			return result;
		}
		public void SetVelocity(Vector2 velocity)
		{
			if (velocity == Body.Offset)
			{
				return;
			}
			Body = SetVelocity(velocity, Body);
			RaiseDestroyed();
		}
		public static Transform2D SetVelocity(Vector2 velocity, Transform2D motion)
		{
			Transform2D result = motion;
			result.Offset = velocity;
			return result;
		}
		public float Radius
		{
			get
			{
				return path.BoundingRadius;
			}
		}
		public void AddOffset(Vector2 offset)
		{
			if (!VectorMath.IsZero(ref offset))
			{
				Body = AddOffset(offset, Body);
				RaiseDestroyed();
			}
		}
		/// <summary>
		/// Moves the pose itself through Translate, by the offset rotated into Body's frame,
		/// instead of changing velocity.
		/// </summary>
		public Transform2D AddOffset(Vector2 offset, Transform2D motion)
		{
			if (VectorMath.IsZero(ref offset))
			{
				return motion;
			}
			Transform2D result = motion;
			Vector2 transformed;
			Body.GetMatrix().TransformNormal(ref offset, out transformed);
			result.Translate(transformed);
			return result;
		}
		public void AddDisplacement(Vector2 displacement)
		{
			if (!VectorMath.IsZero(ref displacement))
			{
				Body = AddDisplacement(displacement, Body);
				RaiseDestroyed();
			}
		}
		public static Transform2D AddDisplacement(Vector2 displacement, Transform2D motion)
		{
			if (VectorMath.IsZero(ref displacement))
			{
				return motion;
			}
			Transform2D result = motion;
			result.Translate(displacement);
			return result;
		}
		public void AddScaledStep(Vector2 step)
		{
			if (!VectorMath.IsZero(ref step))
			{
				Body = AddScaledStep(step, Body);
				RaiseDestroyed();
			}
		}
		/// <summary>
		/// Normalizing and then scaling by length over radius gives step divided by radius, left in
		/// local axes. For example, step (3,4) with radius 2 gives length 5, unit (0.6,0.8), and an
		/// added (1.5,2). The zero check comes first because normalizing a zero vector has no
		/// direction.
		/// </summary>
		public Transform2D AddScaledStep(Vector2 step, Transform2D motion)
		{
			if (VectorMath.IsZero(ref step))
			{
				return motion;
			}
			Transform2D result = motion;
			float length = step.Length();
			step.Normalize();
			step *= length / path.BoundingRadius;
			result.Offset = result.Offset + step;
			return result;
		}
		public void AddTransformedOffset(Vector2 offset)
		{
			if (!VectorMath.IsZero(ref offset))
			{
				Body = AddTransformedOffset(offset, Body);
				RaiseDestroyed();
			}
		}
		public Transform2D AddTransformedOffset(Vector2 offset, Transform2D motion)
		{
			if (VectorMath.IsZero(ref offset))
			{
				return motion;
			}
			Transform2D result = motion;
			Vector2 transformed;
			Body.GetMatrix().TransformNormal(ref offset, out transformed);
			result.Offset = result.Offset + transformed;
			return result;
		}
		/// <summary>
		/// Has no zero check, so it raises the event on every call, including zero offsets.
		/// </summary>
		public void AddLocalOffset(Vector2 offset)
		{
			Vector2 transformed;
			Body.Matrix.TransformNormal(ref offset, out transformed);
			Body.Offset = Body.Offset + transformed;
			RaiseDestroyed();
		}
		public Transform2D AddLocalOffset(Vector2 offset, Transform2D motion)
		{
			Transform2D result = motion;
			Vector2 transformed;
			Body.Matrix.TransformNormal(ref offset, out transformed);
			result.Offset = result.Offset + transformed;
			return result;
		}
		public void AddSpeed(float amount)
		{
			if (amount != 0f)
			{
				// Dividing by the path inertia makes the same amount turn heavier shapes less.
				float delta = amount / path.Inertia;
				Body.Angle = Body.Angle + delta;
				RaiseDestroyed();
			}
		}
		public void AddSpeed(float amount, out Transform2D result)
		{
			result = Body;
			if (amount != 0f)
			{
				float delta = amount / path.Inertia;
				result.Angle = result.Angle + delta;
			}
		}
		public void AddVelocityStep(Vector2 step)
		{
			if (!VectorMath.IsZero(ref step))
			{
				Body = AddVelocityStep(step, Body);
				RaiseDestroyed();
			}
		}
		public Transform2D AddVelocityStep(Vector2 step, Transform2D motion)
		{
			if (VectorMath.IsZero(ref step))
			{
				return motion;
			}
			Transform2D result = motion;
			Vector2 scaled = step / path.BoundingRadius;
			Vector2 transformed;
			Body.GetMatrix().TransformNormal(ref scaled, out transformed);
			result.Offset = result.Offset + transformed;
			return result;
		}
		public void AddSteering(Vector2 force, Vector2 point)
		{
			if (!VectorMath.IsZero(ref force))
			{
				Body = AddSteering(force, point, Body);
				RaiseDestroyed();
			}
		}
		/// <summary>
		/// Splits a force applied at a local point into turn and push. The cross product of the arm
		/// from the centroid with the force, divided by inertia, is added to Angle. The force
		/// magnitude times the cosine between arm and force, divided by radius, pushes along the
		/// arm. For example, arm (2,0) and force (3,0) give torque 0, cosine 1, and a push of
		/// 3/radius along the transformed x axis.
		/// </summary>
		public Transform2D AddSteering(Vector2 force, Vector2 point, Transform2D motion)
		{
			if (VectorMath.IsZero(ref force))
			{
				return motion;
			}
			Transform2D result = motion;
			Vector2 arm = point - path.Centroid;
			float torque = VectorMath.Cross(ref arm, ref force);
			if (torque != 0f)
			{
				result.Angle = result.Angle + torque / path.Inertia;
			}
			float magnitude = force.Length();
			if (magnitude > 0f)
			{
				arm.Normalize();
				force.Normalize();
				float dot;
				Vector2.Dot(ref arm, ref force, out dot);
				magnitude *= dot;
				arm *= magnitude / path.BoundingRadius;
				Vector2 transformed;
				Body.GetMatrix().TransformNormal(ref arm, out transformed);
				result.Offset = result.Offset + transformed;
			}
			return result;
		}
		/// <summary>
		/// Reads Offset multiplied by the bounding radius; the setter divides by it, so a round
		/// trip gives the same value.
		/// </summary>
		public Vector2 ScaledPosition
		{
			get
			{
				Vector2 scaled = Body.Offset;
				scaled *= path.BoundingRadius;
				return scaled;
			}
			set
			{
				Vector2 scaled = value;
				scaled *= 1f / path.BoundingRadius;
				Body.Offset = scaled;
				RaiseDestroyed();
			}
		}
		/// <summary>
		/// Angle times inertia; the setter divides by inertia, the inverse of AddSpeed's scaling.
		/// </summary>
		public float ScaledSpeed
		{
			get
			{
				return Body.Angle * path.Inertia;
			}
			set
			{
				Body.Angle = value / path.Inertia;
				RaiseDestroyed();
			}
		}
		/// <summary>
		/// Order matters: advance first, then clamp speed by keeping direction and setting length
		/// to MaxSpeed, for example Offset (3,4) with MaxSpeed 1 becomes (0.6,0.8). Then clamp
		/// Angle into the range from minus MaxTurn to MaxTurn, and refresh worldCenter from the new
		/// matrix.
		/// </summary>
		public void Integrate()
		{
			Body.Advance(MaxForce, Mass);
			if (Body.Offset.LengthSquared() > MaxSpeed * MaxSpeed)
			{
				Vector2 velocity = Body.Offset;
				velocity.Normalize();
				velocity.X = velocity.X * MaxSpeed;
				velocity.Y = velocity.Y * MaxSpeed;
				Body.Offset = velocity;
			}
			if (Body.Angle > MaxTurn)
			{
				Body.Angle = MaxTurn;
			}
			else if (Body.Angle < -MaxTurn)
			{
				Body.Angle = -MaxTurn;
			}
			worldCenter = Body.GetMatrix().Transform(path.Centroid);
			RaiseDestroyed();
		}
		public void Reset()
		{
			Body.Reset();
			RaiseDestroyed();
		}
	}
	/// <summary>
	/// A node whose pose is a single matrix, with no velocity or shape.
	/// </summary>
	public sealed class FixedAgent : SceneNode
	{
		private AffineMatrix matrix;
		public FixedAgent(Vector2 position)
		{
			MatrixMath2D.CreateTranslation(out matrix, position);
		}
		public override AABox2 Bounds
		{
			get
			{
				if (ZoomLevel != null)
				{
					float size = ZoomLevel.Value;
					return new AABox2(matrix.OffsetX, matrix.OffsetY, size, size);
				}
				return new AABox2(matrix.OffsetX, matrix.OffsetY);
			}
		}
		public override AffineMatrix Appearance
		{
			get
			{
				return matrix;
			}
		}
		public override AffineMatrix Space
		{
			set
			{
				matrix = value;
				RaiseDestroyed();
			}
		}
		public override Vector2 Position
		{
			get
			{
				return matrix.GetTranslation();
			}
			set
			{
				// Writes only the translation entries, so any rotation or scale in the matrix is
				// kept.
				if (matrix.GetTranslation() != value)
				{
					matrix.OffsetX = value.X;
					matrix.OffsetY = value.Y;
					RaiseDestroyed();
				}
			}
		}
		public override Vector2 Offset
		{
			get
			{
				// Always zero, since this node has no velocity.
				return new Vector2(0f, 0f);
			}
		}
	}
}

namespace Geometry
{
	/// <summary>
	/// Keeps a source stream, a serializer and a list of strings for subclasses to use.
	/// </summary>
	public class XmlStringStore
	{
		protected System.IO.Stream stream;
		protected System.Xml.Serialization.XmlSerializer serializer;
		protected System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
		public XmlStringStore(System.IO.Stream source)
		{
			stream = source;
			// The serializer is built for List of string, matching the items field's type.
			serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<string>));
		}
		/// <summary>
		/// Calls to this method are compiled in only when DEBUG is defined.
		/// </summary>
		[System.Diagnostics.ConditionalAttribute("DEBUG")]
		protected void WriteDebug(string message)
		{
		}
	}
}
