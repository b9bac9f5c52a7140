using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.UI.Particles.GPUSimple;

namespace App.Input
{
    /// <summary>
    /// One particle of a <see cref="GpuParticleRenderer"/>. It is born at the emitter's position (the bounds' Min, as the
    /// game's emitters fill it) with the emitter's velocity (Max) plus a random one (horizontal either way along x, vertical
    /// along y), colour and sizes drawn from the settings, then moves under gravity, goes from its start to its end size and
    /// fades out over its duration.
    /// </summary>
    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Color;
        public float StartSize;
        public float EndSize;
        public float Time;
        public float Duration;

        public void Initialize(ParticleSettings settings, Random random, float time, ref EmitterState emitter)
        {
            Position = emitter.Position;
            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            Velocity = emitter.Velocity + new Vector3(horizontal * (float)Math.Cos(angle), MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble()), 0f);
            Color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            StartSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, (float)random.NextDouble());
            EndSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, (float)random.NextDouble());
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
            Vector3 center = Position + Velocity * age + settings.Gravity * (0.5f * age * age);
            float half = 0.5f * MathHelper.Lerp(StartSize, EndSize, progress);
            Vector3 right = new Vector3(half, 0f, 0f);
            Vector3 up = new Vector3(0f, half, 0f);
            Color color = Color * (1f - progress);
            vertices[offset] = new VertexPositionColorTexture(center - right - up, color, new Vector2(0f, 1f));
            vertices[offset + 1] = new VertexPositionColorTexture(center + right - up, color, new Vector2(1f, 1f));
            vertices[offset + 2] = new VertexPositionColorTexture(center + right + up, color, new Vector2(1f, 0f));
            vertices[offset + 3] = new VertexPositionColorTexture(center - right + up, color, new Vector2(0f, 0f));
        }
    }
}
