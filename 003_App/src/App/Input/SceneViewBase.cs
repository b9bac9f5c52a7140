using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Geometry;
using Scene = Geometry.ActorScene;
using SceneNode = Geometry.Emitter;
using IIdentified = Geometry.IProducer;
using ItemAddedHandler = Geometry.ProducerAction;
using FollowTarget = Geometry.Actor;
using NodeHandler = Geometry.ActorAction;
using Combiner = Geometry.Tick;

namespace App.Input
{
	public class SceneViewBase : IDisposable
	{	
		private SpriteAnimator renderer;
		private Scene renderContext;

		private bool shuttingDown;
		private SceneIndex engine;


		protected SceneNodeProxy ActiveScene;
		private ItemAddedHandler frameUpdated;
		private ItemAddedHandler nodeChanged;
		private readonly ItemAddedHandler queueHandler;
		private bool started;


		private Matrix transform = Matrix.Identity;
		private EventBus eventBus = new EventBus();
		public AutoResetEvent FrameReady = new AutoResetEvent(false);

		private int frameInterval = 15;
		private AutoResetEvent renderSignal = new AutoResetEvent(false);
		private readonly ObjectSet<IIdentified> pendingActions = 
			new ObjectSet<IIdentified>();
		private readonly ObjectSet<IIdentified> changedNodes = 
			new ObjectSet<IIdentified>();
		private readonly ObjectSet<IIdentified> releasedNodes = 
			new ObjectSet<IIdentified>();
		private readonly ObjectSet<IIdentified> workBuffer = 
			new ObjectSet<IIdentified>();


		public SceneViewBase(OrbitCamera camera, ViewportKey viewport)
        {
			queueHandler = new ItemAddedHandler(QueueChangedNode);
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

			ActiveScene.AddItemAdded(new ItemAddedHandler(OnFrameUpdated));
			ActiveScene.AddItemRemoved(new ItemAddedHandler(OnNodeChanged));
		}

		public bool IsRendererIdle()
        {
			return renderer.get_Looping();
		}
		public SpriteAnimator GetRenderer()
        {
			return renderer;
		}
		public Scene GetRenderContext()
        {
			return renderContext;
		}
		public void SetRenderContext(Scene value)
        {
			renderContext = value;
		}
		public Combiner GetRenderState()
        {
			return ActiveScene.GetGroup();
		}
		public void SetRenderState(Combiner value)
        {
			ActiveScene.SetGroup(value);
		}
		public SceneIndex GetEngine()
        {
			return engine;
		}
		public SceneNode GetScene()
        {
			return ActiveScene;
		}
		public void AddFrameUpdated(ItemAddedHandler handler)
        {
			ItemAddedHandler current = frameUpdated;
			ItemAddedHandler original;
			do
			{
				original = current;
				ItemAddedHandler combined = (ItemAddedHandler)Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref frameUpdated, combined, original);
			} while (current != original);
		}
		public void RemoveFrameUpdated(ItemAddedHandler handler)
        {
			ItemAddedHandler current = frameUpdated;
			while (true)
			{
				ItemAddedHandler original = current;
				ItemAddedHandler combined = (ItemAddedHandler)Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref frameUpdated, combined, original);
				if (current == original)
				{
					break;
				}
			}
		}
		public void AddNodeChanged(ItemAddedHandler handler)
        {
			ItemAddedHandler current = nodeChanged;
			while (true)
			{
				ItemAddedHandler original = current;
				ItemAddedHandler combined = (ItemAddedHandler)Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref nodeChanged, combined, original);
				if (current == original)
				{
					break;
				}
			}
		}
		public void RemoveNodeChanged(ItemAddedHandler handler)
        {
			ItemAddedHandler current = nodeChanged;
			while (true)
			{
				ItemAddedHandler original = current;
				ItemAddedHandler combined = (ItemAddedHandler)Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref nodeChanged, combined, original);
				if (current == original)
				{
					break;
				}
			}
		}

		private void OnNodeChanged(IIdentified item)
		{
			ItemAddedHandler handler = this.nodeChanged;
			if (handler == null)
			{
				return;
			}
			handler(item);
		}
		private void OnFrameUpdated(IIdentified item)
		{
			ItemAddedHandler handler = this.frameUpdated;
			if (handler == null)
			{
				return;
			}
			handler(item);
		}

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
		public void Dispose()
		{
			Shutdown();

			FrameReady.Close();
			renderSignal.Close();
			eventBus.Shutdown();

			GC.SuppressFinalize(this);
		}
		private void OnCameraUpdated(OrbitCamera camera)
		{
			if (renderContext == null)
			{
				return;
			}
			ActiveScene.SetCullGroup(Scene.SharedTick);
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
			renderContext.AddWaitHandle(renderSignal);
			renderContext.ActorActivated += new NodeHandler(OnNodeAdded);
			renderContext.ActorDeactivated += new NodeHandler(OnNodeRemoved);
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
			renderContext.ActorActivated -= new NodeHandler(OnNodeAdded);
			renderContext.ActorDeactivated -= new NodeHandler(OnNodeRemoved);
		}
		private void OnNodeAdded(FollowTarget node)
		{
			node.AddProducedHandler(queueHandler);
		}
		private void OnNodeRemoved(FollowTarget node)
		{
			if (ActiveScene.TryAccept(node))
			{
				lock (this.changedNodes)
				{
					this.changedNodes.Add(node);
				}
			}
			node.RemoveProducedHandler(new ItemAddedHandler(QueueChangedNode));
		}
		private void QueueChangedNode(IIdentified item)
		{
			FollowTarget node = (FollowTarget)item;
			lock (this.changedNodes)
			{
				this.changedNodes.Add(node);
			}
		}
		private void ProcessQueues()
		{
			bool wasVisible = ActiveScene.IsActive();
			ActiveScene.SetIsVisible(false);
			ActiveScene.SetCullGroup(Scene.SharedTick);
			lock (this.pendingActions)
			{
				if (this.pendingActions.Count > 0)
				{
					using (IEnumerator<IIdentified> items = this.pendingActions.EnumerateItems())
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
					this.workBuffer.AddRange(changedNodes);
					changedNodes.Clear();
				}
			}
			if (this.workBuffer.Count > 0)
			{
				using (IEnumerator<IIdentified> items = this.workBuffer.EnumerateItems())
				{
					while (items.MoveNext())
					{
						items.Current.Detach(ActiveScene);
					}
				}
				this.workBuffer.Clear();
			}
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
				using (IEnumerator<IIdentified> items = this.workBuffer.EnumerateItems())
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
		public void SyncRenderer()
		{
			renderer.MoveTo(renderContext.CurrentTick, Scene.SharedTick);
			ActiveScene.SetCullGroup(Scene.SharedTick);
		}
		public bool IsEnabled()
        {
			return true;
		}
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
			scene.SetGroup(Combiner.Increment(scene.GetGroup()));
			this.SetRenderState(ActiveScene.GetGroup());
			FollowTarget.InvokeCompletionCallbacks();
		}
		
		public Vector2 ProjectToScreen(Vector3 position)
		{
			return engine.World().GetLens().ProjectToScreen(position);
		}
		public Vector2 ProjectNode(FollowTarget node)
		{
			Vector3 translation = node.WorldTransform.Translation;
			return engine.World().GetLens().ProjectToScreen(translation);
		}
		private delegate void ActionHandler();
	}
}
