/*
 * Sets up an actor scene, an orbit camera bound to it and a 1280x720 scene view that renders that
 * scene. It then exposes the scene, view and camera through getters. Disposing the host disposes
 * the view.
 */
namespace App.Input
{
    using Geometry;
    using EngineResources;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    internal sealed class EffectHost : IDisposable
    {
        private SceneViewControl sceneView;
        private OrbitCamera camera;

        public EffectHost()
        {
            var scene = new ActorScene();
            // The camera must exist before the view is built, because the view's constructor
            // receives it through GetEmitter().
            camera = new OrbitCamera(scene, new FloatRange(1, 1000));
            camera.SetTargetDistance(1000);
            camera.SetDistanceSmoothing(0.1f);
            camera.SetZoomSmoothing(0.1f);
            camera.smoothingEnabled = true;
            camera.SetZoomSpeed(0.1f);
            // These bounds are set after construction and apply alongside the range passed to the
            // constructor; the target distance of 1000 lies inside both.
            camera.distanceRange.Minimum = 50;
            camera.distanceRange.Maximum = 5000;
            // Pitch is kept between -1.2 and just below zero, so it stays strictly negative.
            camera.pitchRange.Maximum = -0.0001f;
            camera.pitchRange.Minimum = -1.2f;
            sceneView = new SceneViewControl(GetEmitter(), new ViewportKey()
                {
                    Width = 1280,
                    Height = 720
                });
            sceneView.SetRenderContext(scene);
            sceneView.Start();
        }

        public ActorScene GetState() { return sceneView.GetRenderContext(); }

        public SceneViewControl GetRenderer() { return sceneView; }

        public OrbitCamera GetEmitter() { return camera; }

        public void Dispose()
        {
            // Only the view is released here; the camera and scene are not disposed by this host.
            GetRenderer().Dispose();
        }
    }
}
