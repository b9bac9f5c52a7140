using Microsoft.Xna.Framework;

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
			Matrix current = index.World().GetCamera().GetTransform();
			isVisible = MatrixMath.NearlyEqual(ref current, ref this.OriginalProjectionMatrix, 0.001f, 0.01f);
			if (!isVisible)
			{
				this.OriginalProjectionMatrix = current;
			}
		}

		public override bool GetIsVisible()
		{
			return isVisible;
		}

		public void SetIsVisible(bool value)
		{
			isVisible = value;
		}

		public override bool IntersectsSphere(ref BoundingSphere sphere)
		{
			return this._sceneIndex.IntersectsSphere(ref sphere);
		}

		public override void Update(RenderState state, float time)
		{
			this._sceneIndex.Add(state, time);
		}

		public override bool Contains(IIdentified item)
		{
			return this._sceneIndex.Contains(item);
		}

		public override void Render(RenderState state)
		{
			this._sceneIndex.Remove(state);
		}

		public override void Update(IIdentified item)
		{
			this._sceneIndex.Register(item);
			item.Subscribe(_itemAddedHandler);
			base.OnAttached(item);
		}

		public override void Render(IIdentified item)
		{
			this._sceneIndex.Unregister(item);
			item.Unsubscribe(_itemAddedHandler);
			base.OnDetached(item);
		}

		public override System.Collections.Generic.IEnumerable<ushort> GetIndices()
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
				items[i].Bind(this);
			}
		}

		public Combiner GetGroup()
		{
			return _group;
		}

		public void SetGroup(Combiner value)
		{
			_group = value;
		}

		public Combiner GetCullGroup()
		{
			return _cullGroup;
		}

		public void SetCullGroup(Combiner value)
		{
			_cullGroup = value;
		}
	}
}
