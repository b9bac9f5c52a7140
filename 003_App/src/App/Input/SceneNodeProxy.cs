using Microsoft.Xna.Framework;
using Geometry;
using SceneNode = Geometry.Emitter;
using IIdentified = Geometry.IProducer;
using ItemAddedHandler = Geometry.ProducerAction;
using RenderState = Geometry.SpatialElement;
using Combiner = Geometry.Tick;
using MatrixMath = Geometry.MatrixHelper2;

namespace App.Input
{
	public sealed class SceneNodeProxy : SceneNode
	{
		SceneIndex _sceneIndex;
		readonly ItemAddedHandler _itemAddedHandler;

		Matrix OriginalProjectionMatrix = Matrix.Identity;

		bool isVisible = true;

		readonly System.Collections.Generic.List<IIdentified> mCacheRendData = new System.Collections.Generic.List<IIdentified>();

		public SceneNodeProxy(SceneIndex sceneIndex)
		{
			this._sceneIndex = sceneIndex;
			this._sceneIndex.AddChanged(new CanvasHandler(SceneIndexChanged));
			this._itemAddedHandler = new ItemAddedHandler(ItemAdded);
		}

		void SceneIndexChanged(SceneIndex index)
		{
			Matrix current = index.World().GetTransform();
			isVisible = MatrixMath.IsApproximatelyEqual(ref current, ref this.OriginalProjectionMatrix, 0.001f, 0.01f);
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

		public override void Add(RenderState state, float time)
		{
			this._sceneIndex.Add(state, time);
		}

		public override bool TryAccept(IIdentified item)
		{
			return this._sceneIndex.Contains(item);
		}

		public override void Remove(RenderState state)
		{
			this._sceneIndex.Remove(state);
		}

		public override void Add(IIdentified item)
		{
			this._sceneIndex.Register(item);
			item.Produced += _itemAddedHandler;
			base.RaiseItemAdded(item);
		}

		public override void Remove(IIdentified item)
		{
			this._sceneIndex.Unregister(item);
			item.Produced -= _itemAddedHandler;
			base.RaiseItemRemoved(item);
		}

		public override System.Collections.Generic.IEnumerable<ushort> Indices()
		{
			return this._sceneIndex.Ids();
		}

		void ItemAdded(IIdentified item)
		{
			lock (mCacheRendData)
			{
				mCacheRendData.Add(item);
			}
		}

		public void FlushQueue()
		{
			IIdentified[] items;
			lock (mCacheRendData)
			{
				if (mCacheRendData.Count == 0)
					return;
				items = mCacheRendData.ToArray();
				mCacheRendData.Clear();
			}
			for (int i = 0; i < items.Length; i++)
			{
				items[i].Detach(this);
			}
		}

		public Combiner GetGroup()
		{
			return Input;
		}

		public void SetGroup(Combiner value)
		{
			Input = value;
		}

		public Combiner GetCullGroup()
		{
			return Output;
		}

		public void SetCullGroup(Combiner value)
		{
			Output = value;
		}
	}
}
