/*
 * Connects a camera-driven scene index and a scene proxy to an optional ActorScene render context,
 * and queues actor changes for per-frame processing. Start attaches the render context and
 * subscribes to camera updates; Shutdown undoes both. Each activated actor reports its changes
 * through QueueChangedNode into a locked set, and deactivated actors the scene accepts are added
 * to the same set. ProcessQueues drains that set and the other queues. ReleaseResources runs the
 * per-frame sequence: sync the renderer, detach the engine, drain the queues, flush the scene and
 * advance its group tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Geometry;

namespace App.Input
{
	public class SceneViewBase : IDisposable
	{	
		private SpriteAnimator renderer;
		private ActorScene renderContext;

		private bool shuttingDown;
		private SceneIndex engine;


		/// <summary>
		/// The constructor routes this proxy's item-added events to frameUpdated subscribers and
		/// its item-removed events to nodeChanged subscribers.
		/// </summary>
		protected SceneNodeProxy ActiveScene;
		private ProducerAction frameUpdated;
		private ProducerAction nodeChanged;
		/// <summary>
		/// One delegate instance is attached to every activated actor; OnNodeRemoved detaches it
		/// with a new delegate for the same method, which compares equal.
		/// </summary>
		private readonly ProducerAction queueHandler;
		private bool started;


		private Matrix transform = Matrix.Identity;
		private EventBus eventBus = new EventBus();
		public AutoResetEvent FrameReady = new AutoResetEvent(false);

		private int frameInterval = 15;
		private AutoResetEvent renderSignal = new AutoResetEvent(false);
		private readonly ObjectSet<IProducer> pendingActions = 
			new ObjectSet<IProducer>();
		private readonly ObjectSet<IProducer> changedNodes = 
			new ObjectSet<IProducer>();
		private readonly ObjectSet<IProducer> releasedNodes = 
			new ObjectSet<IProducer>();
		/// <summary>
		/// Scratch set that ProcessQueues reuses for two passes without a lock, so ProcessQueues
		/// must not run on two threads at once.
		/// </summary>
		private readonly ObjectSet<IProducer> workBuffer = 
			new ObjectSet<IProducer>();


		/// <summary>
		/// Sizes the lens to the whole viewport from origin 0,0 before the scene index is built on
		/// the camera.
		/// </summary>
		public SceneViewBase(OrbitCamera camera, ViewportKey viewport)
        {
			queueHandler = new ProducerAction(QueueChangedNode);
			camera.GetLens().Settings = new CameraSettings
			{
				X = 0.0f,
				Y = 0.0f,
				Width = viewport.Width,
				Height = viewport.Height,
			};
			renderer = new SpriteAnimator(this);
			engine = new SceneIndex(camera);
			ActiveScene = new SceneNodeProxy(engine);

			ActiveScene.AddItemAdded(new ProducerAction(OnFrameUpdated));
			ActiveScene.AddItemRemoved(new ProducerAction(OnNodeChanged));
		}

		public bool IsRendererIdle()
        {
			return renderer.get_Looping();
		}
		public SpriteAnimator GetRenderer()
        {
			return renderer;
		}
		public ActorScene GetRenderContext()
        {
			return renderContext;
		}
		public void SetRenderContext(ActorScene value)
        {
			renderContext = value;
		}
		public Tick GetRenderState()
        {
			return ActiveScene.GetGroup();
		}
		public void SetRenderState(Tick value)
        {
			ActiveScene.SetGroup(value);
		}
		public SceneIndex GetEngine()
        {
			return engine;
		}
		public Emitter GetScene()
        {
			return ActiveScene;
		}
		/// <summary>
		/// Lock-free subscribe: combine with the last value read, then CompareExchange; if another
		/// thread replaced the field in between, the returned value differs and the loop retries
		/// with it.
		/// </summary>
		public void AddFrameUpdated(ProducerAction handler)
        {
			ProducerAction current = frameUpdated;
			ProducerAction original;
			do
			{
				original = current;
				ProducerAction combined = (ProducerAction)Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref frameUpdated, combined, original);
			} while (current != original);
		}
		/// <summary>
		/// Same compare-and-retry loop as AddFrameUpdated, with Delegate.Remove.
		/// </summary>
		public void RemoveFrameUpdated(ProducerAction handler)
        {
			ProducerAction current = frameUpdated;
			while (true)
			{
				ProducerAction original = current;
				ProducerAction combined = (ProducerAction)Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref frameUpdated, combined, original);
				if (current == original)
				{
					break;
				}
			}
		}
		public void AddNodeChanged(ProducerAction handler)
        {
			ProducerAction current = nodeChanged;
			while (true)
			{
				ProducerAction original = current;
				ProducerAction combined = (ProducerAction)Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref nodeChanged, combined, original);
				if (current == original)
				{
					break;
				}
			}
		}
		public void RemoveNodeChanged(ProducerAction handler)
        {
			ProducerAction current = nodeChanged;
			while (true)
			{
				ProducerAction original = current;
				ProducerAction combined = (ProducerAction)Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref nodeChanged, combined, original);
				if (current == original)
				{
					break;
				}
			}
		}

		private void OnNodeChanged(IProducer item)
		{
			// Reading the field into a local first means a concurrent unsubscribe cannot null it
			// between the check and the call.
			ProducerAction handler = this.nodeChanged;
			if (handler == null)
			{
				return;
			}
			handler(item);
		}
		private void OnFrameUpdated(IProducer item)
		{
			ProducerAction handler = this.frameUpdated;
			if (handler == null)
			{
				return;
			}
			handler(item);
		}

		/// <summary>
		/// Does nothing if already started. The render context must be set beforehand, or
		/// AttachRenderContext skips it and nothing attaches it later.
		/// </summary>
		public void Start()
        {
			if (started)
			{
				return;
			}
			AttachRenderContext();
			shuttingDown = false;

			var renderInterval = renderer.RenderInterval;

			started = true;

			engine.World().AddUpdated(new ControllerChangedHandler(OnCameraUpdated));
		}
		private static void Log(string message)
        {
		}
		public bool IsRunning()
        {
			return started && !shuttingDown;
		}
		/// <summary>
		/// Guarded by shuttingDown, which Start resets, so start and shutdown can alternate. The
		/// fresh camera delegate removes the one added in Start because delegates for the same
		/// target and method are equal.
		/// </summary>
		public void Shutdown()
        {
			if (shuttingDown)
			{
				return;
			}
			Log("SceneView3D.Shutdown: Initiating thread shutdown.");
			shuttingDown = true;

			eventBus.Shutdown();
			DetachRenderContext();
			started = false;

			engine.World().RemoveUpdated(new ControllerChangedHandler(OnCameraUpdated));

			Log("SceneView3D.Shutdown: Thread shutdown completed.");
		}
		/// <summary>
		/// The wait handles are closed only after Shutdown has unregistered renderSignal from the
		/// render context.
		/// </summary>
		public void Dispose()
		{
			Shutdown();

			FrameReady.Close();
			renderSignal.Close();
			eventBus.Shutdown();

			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Re-culls the render context's actors against the frustum the lens has after each camera
		/// update.
		/// </summary>
		private void OnCameraUpdated(OrbitCamera camera)
		{
			if (renderContext == null)
			{
				return;
			}
			ActiveScene.SetCullGroup(ActorScene.SharedTick);
			Microsoft.Xna.Framework.BoundingFrustum frustum;
			engine.World().GetLens().GetFrustum(out frustum);
			renderContext.CullActors(ActiveScene, ref frustum);
		}
		private void AttachRenderContext()
		{
			if (renderContext == null)
			{
				return;
			}
			// The subscriptions come before the first cull, so actors activated during that cull
			// already get the queue handler.
			renderContext.AddWaitHandle(renderSignal);
			renderContext.ActorActivated += new ActorAction(OnNodeAdded);
			renderContext.ActorDeactivated += new ActorAction(OnNodeRemoved);
			Microsoft.Xna.Framework.BoundingFrustum frustum;
			engine.World().GetLens().GetFrustum(out frustum);
			renderContext.CullActors(ActiveScene, ref frustum);
		}
		private void DetachRenderContext()
		{
			if (renderContext == null)
			{
				return;
			}
			renderContext.RemoveWaitHandle(renderSignal);
			renderContext.ActorActivated -= new ActorAction(OnNodeAdded);
			renderContext.ActorDeactivated -= new ActorAction(OnNodeRemoved);
		}
		private void OnNodeAdded(Actor node)
		{
			node.AddProducedHandler(queueHandler);
		}
		private void OnNodeRemoved(Actor node)
		{
			// A deactivated actor that the scene accepts is queued as changed, so the next
			// ProcessQueues detaches it from the scene.
			if (ActiveScene.TryAccept(node))
			{
				lock (this.changedNodes)
				{
					this.changedNodes.Add(node);
				}
			}
			node.RemoveProducedHandler(new ProducerAction(QueueChangedNode));
		}
		private void QueueChangedNode(IProducer item)
		{
			Actor node = (Actor)item;
			lock (this.changedNodes)
			{
				this.changedNodes.Add(node);
			}
		}
		/// <summary>
		/// Pending actions are detached while the scene is hidden, and the scene's earlier
		/// visibility is restored afterwards.
		/// </summary>
		private void ProcessQueues()
		{
			bool wasVisible = ActiveScene.IsActive();
			ActiveScene.SetIsVisible(false);
			ActiveScene.SetCullGroup(ActorScene.SharedTick);
			lock (this.pendingActions)
			{
				if (this.pendingActions.Count > 0)
				{
					using (IEnumerator<IProducer> items = this.pendingActions.EnumerateItems())
					{
						while (items.MoveNext())
						{
							items.Current.Detach(ActiveScene);
						}
					}
					this.pendingActions.Clear();
				}
			}
			ActiveScene.SetIsVisible(wasVisible);
			lock (this.changedNodes)
			{
				if (this.changedNodes.Count > 0)
				{
					// The set is copied and cleared under the lock, then detached outside it, so
					// QueueChangedNode callers are not blocked during detaching.
					this.workBuffer.AddRange(changedNodes);
					changedNodes.Clear();
				}
			}
			if (this.workBuffer.Count > 0)
			{
				using (IEnumerator<IProducer> items = this.workBuffer.EnumerateItems())
				{
					while (items.MoveNext())
					{
						items.Current.Detach(ActiveScene);
					}
				}
				this.workBuffer.Clear();
			}
			// Released nodes go through the same buffer, but are cleared rather than detached.
			lock (this.releasedNodes)
			{
				if (this.releasedNodes.Count > 0)
				{
					this.workBuffer.AddRange(releasedNodes);
					releasedNodes.Clear();
				}
			}
			if (this.workBuffer.Count > 0)
			{
				using (IEnumerator<IProducer> items = this.workBuffer.EnumerateItems())
				{
					while (items.MoveNext())
					{
						items.Current.Clear();
					}
				}
				this.workBuffer.Clear();
			}
		}
		public bool GetStarted()
        {
			return started;
		}
		public void SetStarted(bool value)
        {
			ApplyStarted(value);
		}
		/// <summary>
		/// Acts only when the value differs from the current state; when stopping, started is
		/// cleared before Shutdown runs.
		/// </summary>
		private void ApplyStarted(bool value)
        {
			if (value)
			{
				if (started)
				{
					return;
				}
				Start();
				started = true;
				return;
			}
			else
			{
				if (!started)
				{
					return;
				}
				started = false;
				Shutdown();
				return;
			}
		}
		/// <summary>
		/// Requires a render context, because it reads the context's current tick.
		/// </summary>
		public void SyncRenderer()
		{
			renderer.MoveTo(renderContext.CurrentTick, ActorScene.SharedTick);
			ActiveScene.SetCullGroup(ActorScene.SharedTick);
		}
		public bool IsEnabled()
        {
			return true;
		}
		/// <summary>
		/// The guard comes first because SyncRenderer dereferences the render context. Queues are
		/// drained before the scene is flushed, and the group tick advances by one each call.
		/// </summary>
		protected void ReleaseResources()
		{
			if (renderContext == null)
			{
				return;
			}
			SyncRenderer();
			engine.Detach();
			ProcessQueues();
			ActiveScene.FlushQueue();
			SceneNodeProxy scene = ActiveScene;
			scene.SetGroup(Tick.Increment(scene.GetGroup()));
			this.SetRenderState(ActiveScene.GetGroup());
			Actor.InvokeCompletionCallbacks();
		}
		
		public Vector2 ProjectToScreen(Vector3 position)
		{
			return engine.World().GetLens().ProjectToScreen(position);
		}
		/// <summary>
		/// Projects the node's world-space translation, not its bounds.
		/// </summary>
		public Vector2 ProjectNode(Actor node)
		{
			Vector3 translation = node.WorldTransform.Translation;
			return engine.World().GetLens().ProjectToScreen(translation);
		}
		private delegate void ActionHandler();
	}
}
