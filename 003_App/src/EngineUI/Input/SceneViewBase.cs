using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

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
		private readonly ActionBuffer<IIdentified> pendingActions = 
			new ActionBuffer<IIdentified>();
		private readonly ActionBuffer<IIdentified> changedNodes = 
			new ActionBuffer<IIdentified>();
		private readonly ActionBuffer<IIdentified> releasedNodes = 
			new ActionBuffer<IIdentified>();
		private readonly ActionBuffer<IIdentified> workBuffer = 
			new ActionBuffer<IIdentified>();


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

			ActiveScene.AddUpdatedHandler(new ItemAddedHandler(OnFrameUpdated));
			ActiveScene.AddChangedHandler(new ItemAddedHandler(OnNodeChanged));
		}

		public bool IsRendererIdle()
        {
			return renderer.Looping;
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
			if (this.nodeChanged == null)
			{
				return;
			}
			this.nodeChanged(item);
		}
		private void OnFrameUpdated(IIdentified item)
		{
			if (this.frameUpdated == null)
			{
				return;
			}
			this.frameUpdated(item);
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
			return started && shuttingDown;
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
			ActiveScene.SetCullGroup(Scene.GetActiveGroup());
			Microsoft.Xna.Framework.BoundingFrustum frustum;
			engine.World().GetLens().GetFrustum(out frustum);
			renderContext.Cull(ActiveScene, ref frustum);
		}
		private void AttachRenderContext()
		{
			if (renderContext == null)
			{
				return;
			}
			renderContext.AddSignal(renderSignal);
			renderContext.AddNodeAdded(new NodeHandler(OnNodeAdded));
			renderContext.AddNodeRemoved(new NodeHandler(OnNodeRemoved));
			Microsoft.Xna.Framework.BoundingFrustum frustum;
			engine.World().GetLens().GetFrustum(out frustum);
			renderContext.Cull(ActiveScene, ref frustum);
		}
		private void DetachRenderContext()
		{
			if (renderContext == null)
			{
				return;
			}
			renderContext.RemoveSignal(renderSignal);
			renderContext.RemoveNodeAdded(new NodeHandler(OnNodeAdded));
			renderContext.RemoveNodeRemoved(new NodeHandler(OnNodeRemoved));
		}
		private void OnNodeAdded(FollowTarget node)
		{
			node.AddChanged(queueHandler);
		}
		private void OnNodeRemoved(FollowTarget node)
		{
			if (ActiveScene.Contains(node))
			{
				lock (this.changedNodes)
				{
					this.changedNodes.Add(node);
				}
			}
			node.RemoveChanged(new ItemAddedHandler(QueueChangedNode));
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
			bool wasVisible = ActiveScene.GetIsVisible();
			ActiveScene.SetIsVisible(false);
			ActiveScene.SetCullGroup(Scene.GetActiveGroup());
			lock (this.pendingActions)
			{
				if (this.pendingActions.GetCount() > 0)
				{
					using (IEnumerator<IIdentified> items = this.pendingActions.GetItems())
					{
						while (items.MoveNext())
						{
							items.Current.Apply(ActiveScene);
						}
					}
					this.pendingActions.Clear();
				}
			}
			ActiveScene.SetIsVisible(wasVisible);
			lock (this.changedNodes)
			{
				if (this.changedNodes.GetCount() > 0)
				{
					this.workBuffer.AddRange(changedNodes);
					changedNodes.Clear();
				}
			}
			if (this.workBuffer.GetCount() > 0)
			{
				using (IEnumerator<IIdentified> items = this.workBuffer.GetItems())
				{
					while (items.MoveNext())
					{
						items.Current.Apply(ActiveScene);
					}
				}
				this.workBuffer.Clear();
			}
			lock (this.releasedNodes)
			{
				if (this.releasedNodes.GetCount() > 0)
				{
					this.workBuffer.AddRange(releasedNodes);
					releasedNodes.Clear();
				}
			}
			if (this.workBuffer.GetCount() > 0)
			{
				using (IEnumerator<IIdentified> items = this.workBuffer.GetItems())
				{
					while (items.MoveNext())
					{
						items.Current.Release();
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
			renderer.MoveTo(renderContext.GetCombiner(), Scene.GetActiveGroup());
			ActiveScene.SetCullGroup(Scene.GetActiveGroup());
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
			scene.SetGroup(Combiner.Next(scene.GetGroup()));
			this.SetRenderState(ActiveScene.GetGroup());
			FollowTarget.EndFrame();
		}
		
		public Vector2 ProjectToScreen(Vector3 position)
		{
			return engine.World().GetLens().ProjectToScreen(position);
		}
		public Vector2 ProjectNode(FollowTarget node)
		{
			Vector3 translation = node.Transform.Translation;
			return engine.World().GetLens().ProjectToScreen(translation);
		}
		private delegate void ActionHandler();
	}
}
