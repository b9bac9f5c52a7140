using System;
using System.Collections.Generic;
using Geometry;
namespace App.Input
{
		public sealed class MarkerRegistry
		{
			public float OffsetX;
			public float OffsetY;
			public float Width;
			public float Height;
			private List<KeyboardState2> markers = new List<KeyboardState2>();
			private ObjectSet<KeyboardState2> markerSet = new ObjectSet<KeyboardState2>();
			public bool IsEmpty()
			{
				return this.markers.Count == 0;
			}
			public void AddMarker(KeyboardState2 e)
			{
				MarkerRegistry.AddState addState = new MarkerRegistry.AddState();
				addState.owner = this;
				addState.marker = e;
				EngineContext.Timer.AddHandler(new Action(addState.ApplyAdd));
			}
			public void RemoveMarker(KeyboardState2 e)
			{
				MarkerRegistry.RemoveState removeState = new MarkerRegistry.RemoveState();
				removeState.owner = this;
				removeState.marker = e;
				EngineContext.Timer.AddHandler(new Action(removeState.ApplyRemove));
			}
			private sealed class AddState
			{
				public MarkerRegistry owner;
				public KeyboardState2 marker;
				public void ApplyAdd()
				{
					bool flag = !this.owner.markerSet.Contains(this.marker);
					if (flag)
					{
						this.owner.markers.Add(this.marker);
						this.owner.markerSet.Add(this.marker);
					}
				}
			}
			private sealed class RemoveState
			{
				public MarkerRegistry owner;
				public KeyboardState2 marker;
				public void ApplyRemove()
				{
					bool flag = this.owner.markerSet.Contains(this.marker);
					if (flag)
					{
						this.owner.markers.Remove(this.marker);
						this.owner.markerSet.Remove(this.marker);
					}
				}
			}
		}
}
