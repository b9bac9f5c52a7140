using System;
using App.Input;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.App
{
    public sealed class CameraTests
    {
        private readonly ActorScene scene = new ActorScene();
        private readonly OrbitCamera camera;
        private int updates;

        public CameraTests()
        {
            camera = new OrbitCamera(scene, new FloatRange(1, 1000));
            camera.GetLens().Settings = new CameraSettings { Width = 800, Height = 600 };
            camera.AddUpdated(delegate { updates++; });
            // The camera's handlers join the scene on its first tick.
            scene.SignalWaitHandles();
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
        }

        private void UpdateViewport()
        {
            camera.UpdateViewport(new FrameSize(camera.GetLens()));
        }

        [Fact]
        public void TheEyeOrbitsThePivotAtTheSetDistanceHeadingAndPitchAndTheLensLooksAtThePivot()
        {
            Vector3 pivot = new Vector3(10, 0, 5);
            camera.SetPivot(pivot);
            camera.SetDistance(100);
            camera.SetHeading(MathHelper.PiOver2);
            camera.SetPitch(-1);
            scene.SignalWaitHandles();
            UpdateViewport();

            // (0, 100, 0) turned by the pitch about x, then by the heading about y.
            Vector3 eye = pivot + new Vector3(-100 * (float)Math.Sin(1), 100 * (float)Math.Cos(1), 0);
            Near(eye, camera.GetPosition());
            Near(eye, camera.GetTransform().Translation);
            Vector2 centre = camera.GetLens().ProjectToScreen(pivot);
            Assert.Equal(400, centre.X, 2);
            Assert.Equal(300, centre.Y, 2);
        }

        [Fact]
        public void TheCameraMovesToItsTargetPivotOnEveryAxisAndEasesToItsTargetDistanceAndZoom()
        {
            camera.SetDistanceSmoothing(0.5f);
            camera.SetTargetDistance(200);
            camera.SetZoomSmoothing(0.5f);
            camera.SetTargetZoom(0.5f);
            camera.SetTargetPivot(new Vector3(0, 0, 50));
            scene.SignalWaitHandles();

            Near(new Vector3(0, 0, 50), camera.GetPivot());
            Assert.Equal(100, camera.GetDistance());
            scene.SignalWaitHandles();
            Assert.Equal(150, camera.GetDistance());
            Assert.Equal(0.45f, camera.GetZoom(), 4);
        }

        [Fact]
        public void TheCameraTellsOfAViewportUpdateOnlyWhenTheViewChangedAndZoomWidensTheLens()
        {
            camera.SetDistance(100);
            scene.SignalWaitHandles();
            UpdateViewport();
            UpdateViewport();
            Assert.Equal(1, updates);
            Vector2 centre = new Vector2(400, 300);
            float before = Vector2.Distance(centre, camera.GetLens().ProjectToScreen(new Vector3(20, 0, 0)));

            camera.SetZoom(0.6f);
            UpdateViewport();

            Assert.Equal(2, updates);
            Assert.True(Vector2.Distance(centre, camera.GetLens().ProjectToScreen(new Vector3(20, 0, 0))) < before);
        }
    }
}
