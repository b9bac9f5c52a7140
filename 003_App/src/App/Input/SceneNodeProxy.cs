/*
 * Adapts a SceneIndex to the Emitter contract by forwarding spatial queries, element adds and
 * removes, and producer registration to the index. Every index change recomputes visibility by
 * comparing the world transform with the last stored one. Registered producers have their Produced
 * event hooked, and produced items wait in a locked list until FlushQueue detaches them from this
 * proxy.
 */
using Microsoft.Xna.Framework;
using Geometry;

namespace App.Input
{
	public sealed class SceneNodeProxy : Emitter
	{
		SceneIndex _sceneIndex;
		readonly ProducerAction _itemAddedHandler;

		Matrix OriginalProjectionMatrix = Matrix.Identity;

		bool isVisible = true;

		readonly System.Collections.Generic.List<IProducer> mCacheRendData = new System.Collections.Generic.List<IProducer>();

		public SceneNodeProxy(SceneIndex sceneIndex)
		{
			this._sceneIndex = sceneIndex;
			this._sceneIndex.AddChanged(new CanvasHandler(SceneIndexChanged));
			this._itemAddedHandler = new ProducerAction(ItemAdded);
		}

		void SceneIndexChanged(SceneIndex index)
		{
			Matrix current = index.World().GetTransform();
			// Visible only when the transform matches the stored one within the given tolerances;
			// a moved transform becomes the new baseline, so the next change event at that
			// position reports visible again.
			isVisible = MatrixHelper2.IsApproximatelyEqual(ref current, ref this.OriginalProjectionMatrix, 0.001f, 0.01f);
			if (!isVisible)
			{
				this.OriginalProjectionMatrix = current;
			}
		}

		public override bool IsActive()
		{
			return isVisible;
		}

		public void SetIsVisible(bool value)
		{
			isVisible = value;
		}

		public override bool Intersects(ref BoundingSphere sphere)
		{
			return this._sceneIndex.IntersectsSphere(ref sphere);
		}

		public override void Add(SpatialElement state, float time)
		{
			this._sceneIndex.Add(state, time);
		}

		public override bool TryAccept(IProducer item)
		{
			return this._sceneIndex.Contains(item);
		}

		public override void Remove(SpatialElement state)
		{
			this._sceneIndex.Remove(state);
		}

		public override void Add(IProducer item)
		{
			this._sceneIndex.Register(item);
			// The same handler instance is reused, so Remove can unhook exactly what was hooked
			// here.
			item.Produced += _itemAddedHandler;
			base.RaiseItemAdded(item);
		}

		public override void Remove(IProducer item)
		{
			this._sceneIndex.Unregister(item);
			item.Produced -= _itemAddedHandler;
			base.RaiseItemRemoved(item);
		}

		public override System.Collections.Generic.IEnumerable<ushort> Indices()
		{
			return this._sceneIndex.Ids();
		}

		void ItemAdded(IProducer item)
		{
			lock (mCacheRendData)
			{
				mCacheRendData.Add(item);
			}
		}

		public void FlushQueue()
		{
			IProducer[] items;
			lock (mCacheRendData)
			{
				if (mCacheRendData.Count == 0)
					return;
				// Copying and clearing under the lock, then detaching outside it, leaves items
				// produced in the meantime for the next flush.
				items = mCacheRendData.ToArray();
				mCacheRendData.Clear();
			}
			for (int i = 0; i < items.Length; i++)
			{
				items[i].Detach(this);
			}
		}

		public Tick GetGroup()
		{
			return Input;
		}

		public void SetGroup(Tick value)
		{
			Input = value;
		}

		public Tick GetCullGroup()
		{
			return Output;
		}

		public void SetCullGroup(Tick value)
		{
			Output = value;
		}
	}
}
