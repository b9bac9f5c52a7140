using System;
using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework.Input;
namespace App.Input
{
		public sealed class MarkerRegistry
		{
			public float OffsetX;
			public float OffsetY;
			public float Width;
			public float Height;
			private List<KeyboardState> markers = new List<KeyboardState>();
			private ObjectSet<KeyboardState> markerSet = new ObjectSet<KeyboardState>();
			public bool IsEmpty()
			{
				return this.markers.Count == 0;
			}
			public void AddMarker(KeyboardState e)
			{
				MarkerRegistry.AddState addState = new MarkerRegistry.AddState();
				addState.owner = this;
				addState.marker = e;
				EngineContext.Timer.AddHandler(new Action(addState.ApplyAdd));
			}
			public void RemoveMarker(KeyboardState e)
			{
				MarkerRegistry.RemoveState removeState = new MarkerRegistry.RemoveState();
				removeState.owner = this;
				removeState.marker = e;
				EngineContext.Timer.AddHandler(new Action(removeState.ApplyRemove));
			}
			private sealed class AddState
			{
				public MarkerRegistry owner;
				public KeyboardState marker;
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
				public KeyboardState marker;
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
