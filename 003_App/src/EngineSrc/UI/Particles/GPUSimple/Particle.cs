using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.UI.Particles.GPUSimple;

namespace App.Input
{
    /// <summary>
    /// One particle of a <see cref="GpuParticleRenderer"/>. It is born at a random point of the emitter's bounds
    /// with a random velocity, colour, size and spin drawn from the settings, then moves under gravity,
    /// slows towards EndVelocity, grows from its start to its end size and fades out over its duration.
    /// </summary>
    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Color;
        public float StartSize;
        public float EndSize;
        public float RotateSpeed;
        public float Time;
        public float Duration;

        public void Initialize(ParticleSettings settings, Random random, float time, ref Bounds bounds)
        {
            Position = new Vector3(
                MathHelper.Lerp(bounds.Min.X, bounds.Max.X, (float)random.NextDouble()),
                MathHelper.Lerp(bounds.Min.Y, bounds.Max.Y, (float)random.NextDouble()),
                MathHelper.Lerp(bounds.Min.Z, bounds.Max.Z, (float)random.NextDouble()));
            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            Velocity = new Vector3(horizontal * (float)Math.Cos(angle), MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble()), horizontal * (float)Math.Sin(angle));
            Color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            StartSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, (float)random.NextDouble());
            EndSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, (float)random.NextDouble());
            RotateSpeed = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, (float)random.NextDouble());
            Time = time;
            Duration = (float)settings.Duration.TotalSeconds * (1f + settings.DurationRandomness * (float)random.NextDouble());
        }

        public bool IsExpired(float time)
        {
            return time - Time >= Duration;
        }

        /// <summary>
        /// Writes the particle's quad at the given time: four corners round its centre, in the order the index buffer joins them.
        /// </summary>
        public void WriteVertices(float time, ParticleSettings settings, VertexPositionColorTexture[] vertices, int offset)
        {
            float age = time - Time;
            float progress = MathHelper.Clamp(age / Duration, 0f, 1f);
            float endScale = settings.EndVelocity;
            Vector3 center = Position + Velocity * age * (1f + (endScale - 1f) * progress * 0.5f) + settings.Gravity * (0.5f * age * age);
            float half = 0.5f * MathHelper.Lerp(StartSize, EndSize, progress);
            float rotation = RotateSpeed * age;
            float cos = (float)Math.Cos(rotation) * half;
            float sin = (float)Math.Sin(rotation) * half;
            Vector3 right = new Vector3(cos, sin, 0f);
            Vector3 up = new Vector3(-sin, cos, 0f);
            Color color = Color * (1f - progress);
            vertices[offset] = new VertexPositionColorTexture(center - right - up, color, new Vector2(0f, 1f));
            vertices[offset + 1] = new VertexPositionColorTexture(center + right - up, color, new Vector2(1f, 1f));
            vertices[offset + 2] = new VertexPositionColorTexture(center + right + up, color, new Vector2(1f, 0f));
            vertices[offset + 3] = new VertexPositionColorTexture(center - right + up, color, new Vector2(0f, 0f));
        }
    }
}
