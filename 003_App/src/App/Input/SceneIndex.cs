using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Threading;
using Geometry;
namespace App.Input
{
		public sealed class SceneIndex
		{
			private sealed class ScoreKey : IComparable<SceneIndex.ScoreKey>
			{
				private readonly double score;
				private readonly UniqueId2<SceneIndex.ScoreKey> sequence = UniqueId2<SceneIndex.ScoreKey>.Next();
				public ScoreKey(double e)
				{
					this.score = e;
				}
				public int CompareTo(SceneIndex.ScoreKey other)
				{
					bool flag = (object)other == (object)this;
					int result;
					if (flag)
					{
						result = 0;
					}
					else
					{
						bool flag2 = this.score < other.score;
						if (flag2)
						{
							result = -1;
						}
						else
						{
							bool flag3 = this.score > other.score;
							if (flag3)
							{
								result = 1;
							}
							else
							{
								result = this.sequence.CompareTo(other.sequence);
							}
						}
					}
					return result;
				}
			}
			private static SceneIndex instance;
			private FrameSize anchor;
			private OrbitCamera world;
			private CanvasHandler changed;
			private ObjectSet<ushort> ids = new ObjectSet<ushort>();
			private SortedList<SceneIndex.ScoreKey, SpatialElement> entries = new SortedList<SceneIndex.ScoreKey, SpatialElement>();
			public SceneIndex(OrbitCamera e)
			{
				SceneIndex.instance = this;
				this.anchor = new FrameSize(e.GetLens());
				this.world = e;
			}
			public FrameSize Anchor()
			{
				return this.anchor;
			}
			public OrbitCamera World()
			{
				return this.world;
			}
			public int Count()
			{
				return this.entries.Count;
			}
			public void Add(SpatialElement e, double f)
			{
				SceneIndex.ScoreKey key = new SceneIndex.ScoreKey(f);
				this.entries.Add(key, e);
			}
			public void Remove(SpatialElement e)
			{
				int num = this.entries.IndexOfValue(e);
				bool flag = num >= 0;
				if (flag)
				{
					this.entries.RemoveAt(num);
				}
			}
			public bool Contains(IProducer e)
			{
				ushort value = e.Priority;
				bool result;
				ObjectSet<ushort> syncRoot;
				Monitor.Enter(syncRoot = this.ids);
				try
				{
					result = this.ids.Contains(value);
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
				return result;
			}
			public void Register(IProducer e)
			{
				ushort value = e.Priority;
				ObjectSet<ushort> syncRoot;
				Monitor.Enter(syncRoot = this.ids);
				try
				{
					this.ids.Add(value);
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}
			public void Unregister(IProducer e)
			{
				ushort value = e.Priority;
				ObjectSet<ushort> syncRoot;
				Monitor.Enter(syncRoot = this.ids);
				try
				{
					bool flag = this.ids.Remove(value);
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}
			public IEnumerable<ushort> Ids()
			{
				return this.ids;
			}
			public bool IntersectsSphere(ref BoundingSphere e)
			{
				return this.world.GetLens().Intersects(ref e);
			}
			public void AddChanged(CanvasHandler e)
			{
				CanvasHandler handler = this.changed;
				while (true)
				{
					CanvasHandler handler2 = handler;
					handler = System.Threading.Interlocked.CompareExchange<CanvasHandler>(ref this.changed, (CanvasHandler)System.Delegate.Combine(handler2, e), handler2);
					bool flag = handler == handler2;
					if (flag)
					{
						break;
					}
				}
			}
			public void RemoveChanged(CanvasHandler e)
			{
				CanvasHandler handler = this.changed;
				while (true)
				{
					CanvasHandler handler2 = handler;
					handler = System.Threading.Interlocked.CompareExchange<CanvasHandler>(ref this.changed, (CanvasHandler)System.Delegate.Remove(handler2, e), handler2);
					bool flag = handler == handler2;
					if (flag)
					{
						break;
					}
				}
			}
			public void Detach()
			{
				this.world.UpdateViewport(this.anchor);
				bool flag = this.changed != null;
				if (flag)
				{
					this.changed(this);
				}
			}
			public void DrawEntries(BatchContext e)
			{
				IList<SpatialElement> il = this.entries.Values;
				int i = 0;
				while (i < il.Count)
				{
					il[i].Render(e.GetRenderer());
					i++;
				}
				e.Flush();
			}
		}
}
