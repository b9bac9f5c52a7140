/*
 * Holds shared references to a graphics device, a job scheduler, a controller manager and a
 * deferred action queue, all set together by Initialize. Initialize also records the calling
 * thread, which IsUiThread compares against later. Until Initialize runs, every property returns
 * null.
 */
using Geometry;

namespace App.Input
{
    public static class EngineContext
    {
        private static System.Threading.Thread uiThread = null;
        private static Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice = null;
        private static JobScheduler content = null;
        private static ControllerManager window = null;
        private static DeferredActionQueue timer = null;
        public static Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }
        public static JobScheduler Content
        {
            get { return content; }
        }
        public static ControllerManager Window
        {
            get { return window; }
        }
        public static DeferredActionQueue Timer
        {
            get { return timer; }
        }
        public static void Initialize(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, JobScheduler loader, ControllerManager controllers)
        {
            graphicsDevice = device;
            content = loader;
            window = controllers;
            // Whichever thread calls Initialize becomes the thread IsUiThread reports true for, so
            // Initialize must run on that thread.
            uiThread = System.Threading.Thread.CurrentThread;
            // Each call builds a new queue, and ShutdownTimer is what disposes it.
            timer = new DeferredActionQueue();
        }
        public static void ShutdownTimer()
        {
            // After the first shutdown the field is null, so later calls do nothing until
            // Initialize runs again.
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
        public static void AssertUiThread()
        {
            // Throws on every call and checks nothing; IsUiThread is the property that actually
            // compares threads.
            throw new System.Exception("VerifyUIThread should not be getting called.");
        }
        public static bool IsUiThread
        {
            // Before Initialize the stored thread is null, so this is false on every thread.
            get { return System.Threading.Thread.CurrentThread == uiThread; }
        }
    }
}
