using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Input
{
    /// <summary>
    /// The view and projection matrices that painters and renderers draw with.
    /// </summary>
    public class Camera
    {
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;

        public Matrix CameraView
        {
            get { return View; }
        }

        public Matrix CameraProjection
        {
            get { return Projection; }
        }
    }

    /// <summary>
    /// The screen rectangle a lens renders into, in pixels.
    /// </summary>
    public struct CameraSettings
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
    }

    /// <summary>
    /// A size as a key: width and height.
    /// </summary>
    public struct ViewportKey
    {
        public float Width;
        public float Height;

        public static Vector2 Convert(ViewportKey key)
        {
            return new Vector2(key.Width, key.Height);
        }

        public static ViewportKey Convert(Vector2 size)
        {
            ViewportKey key;
            key.Width = size.X;
            key.Height = size.Y;
            return key;
        }
    }

    /// <summary>
    /// A perspective camera looking from Position at Target. Zoom is the field of view as a fraction of pi.
    /// Update recomputes the matrices and the frustum from the values set.
    /// </summary>
    public sealed class Lens : Camera
    {
        public CameraSettings Settings;
        public float Near = 1f;
        public float Far = 1000f;
        public float AspectRatio = 1f;
        public float Zoom = 0.3f;
        public Vector3 Position;
        public Vector3 Target = Vector3.Forward;
        public Vector3 Up = Vector3.Up;
        private bool upToDate;
        private readonly BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);

        public Viewport Viewport
        {
            get { return new Viewport((int)Settings.X, (int)Settings.Y, (int)Settings.Width, (int)Settings.Height); }
        }

        public void Update(OrbitCamera camera)
        {
            Matrix view = Matrix.CreateLookAt(Position, Target, Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(Zoom * MathHelper.Pi, AspectRatio, Near, Far);
            upToDate = view == View && projection == Projection;
            View = view;
            Projection = projection;
            frustum.Matrix = view * projection;
        }

        /// <summary>
        /// True when the last Update left the matrices as they were.
        /// </summary>
        public bool IsUpToDate()
        {
            return upToDate;
        }

        public void GetFrustum(out BoundingFrustum result)
        {
            result = new BoundingFrustum(frustum.Matrix);
        }

        public bool Intersects(ref BoundingSphere sphere)
        {
            return frustum.Intersects(sphere);
        }

        public Vector2 ProjectToScreen(Vector3 position)
        {
            Vector3 screen = Viewport.Project(position, Projection, View, Matrix.Identity);
            return new Vector2(screen.X, screen.Y);
        }
    }

    /// <summary>
    /// What a frame is drawn with: the device, the camera, and the renderer that batches instanced models.
    /// Flush draws what was batched, from the camera's view.
    /// </summary>
    public sealed class BatchContext
    {
        private readonly Camera camera;
        private readonly Geometry.Renderer renderer = new Geometry.Renderer();

        public BatchContext(GraphicsDevice device, Camera camera)
        {
            this.camera = camera;
            renderer.Device = device;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return renderer.Device; }
        }

        public Camera GetCamera()
        {
            return camera;
        }

        public Geometry.Renderer GetRenderer()
        {
            return renderer;
        }

        public void Flush()
        {
            renderer.State.View = camera.View;
            renderer.Render();
        }
    }
}
