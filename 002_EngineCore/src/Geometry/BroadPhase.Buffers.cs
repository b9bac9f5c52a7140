using System;
using Microsoft.Xna.Framework;
namespace Geometry {
// The buffered half: endpoints are kept in two sorted lists (X and Y) between sentinels; "prev" points to the
// higher neighbour, "next" to the lower one. A moving endpoint that passes an endpoint of another fixture starts
// or ends their overlap on that axis, which adds or removes their pair.
public sealed partial class BroadPhase {
	// The endpoints of each inserted fixture: min X, max X, min Y, max Y.
	private readonly ushort[] fixtureEnds = new ushort[MaxFixtures * 4];

	// Takes out a fixture queued by QueueMove: its buffered entries, pairs and endpoints go, then its index.
	private unsafe void FlushQueued()
	{
		lock(syncRoot){
			ushort index;
			fixed (ushort* pendingSlots = &buffers.pendingBuffer.Element){
				index=pendingSlots[--queuedCount];}
			SceneNode node=fixtures.Get(index);
			if(node==null)
				return;
			node.Pivot.QueueIndex=0;
			if(node.Pivot.MoveIndex!=0)
			{
				fixed (ushort* moveSlots = &buffers.moveBuffer.Element){
					moveSlots[node.Pivot.MoveIndex-1]=NullId;}
				node.Pivot.MoveIndex=0;
			}
			if(node.Pivot.FreeIndex!=0)
			{
				fixed (ushort* freeSlots = &buffers.freeBuffer.Element){
					freeSlots[node.Pivot.FreeIndex-1]=NullId;}
				node.Pivot.FreeIndex=0;
			}
			if(node.Pivot.IsInserted)
			{
				for(ushort pair=pairs.FirstPair(index);pair!=NullId;pair=pairs.FirstPair(index))
					pairs.RemoveIndex(pair);
				for(int i=0;i<4;++i)
				{
					BroadPhase.Endpoint.Unlink(fixtureEnds[index*4+i]);
					BroadPhase.Endpoint.Free(fixtureEnds[index*4+i]);
				}
				node.Destroyed -= movedHandler;
				node.Pivot.IsInserted=false;
			}
			lock(fixtures){
				fixtures.Detach(index);}
		}
	}

	// Moves the endpoints of the fixtures that moved to their new bounds.
	private unsafe void SortEndpoints()
	{
		lock(syncRoot){
			for(int i=0;i<moveCount;++i)
			{
				ushort index;
				fixed (ushort* moveSlots = &buffers.moveBuffer.Element){
					index=moveSlots[i];}
				if(index==NullId)
					continue;
				SceneNode node=fixtures.Get(index);
				node.Pivot.MoveIndex=0;
				if(!node.Pivot.IsInserted)
					continue;
				AABox2 bounds=node.Bounds;
				MoveAxis(index,0,bounds.Left,bounds.Right);
				MoveAxis(index,2,bounds.Bottom,bounds.Top);
			}
			moveCount=0;
		}
	}

	// Inserts the last added fixture: its endpoints start at the bottom of each list and rise to their places.
	private unsafe void FlushAdded()
	{
		lock(syncRoot){
			ushort index;
			fixed (ushort* freeSlots = &buffers.freeBuffer.Element){
				index=freeSlots[--freeCount];}
			if(index==NullId)
				return;
			SceneNode node=fixtures.Get(index);
			node.Pivot.FreeIndex=0;
			AABox2 bounds=node.Bounds;
			fixtureEnds[index*4]=BroadPhase.Endpoint.Allocate(index,bounds.Left,true);
			fixtureEnds[index*4+1]=BroadPhase.Endpoint.Allocate(index,bounds.Right,false);
			fixtureEnds[index*4+2]=BroadPhase.Endpoint.Allocate(index,bounds.Bottom,true);
			fixtureEnds[index*4+3]=BroadPhase.Endpoint.Allocate(index,bounds.Top,false);
			InsertAxis(index,0,lowerX,bounds.Left,bounds.Right);
			InsertAxis(index,2,lowerY,bounds.Bottom,bounds.Top);
			node.Pivot.IsInserted=true;
			node.Destroyed += movedHandler;
		}
	}

	private unsafe void InsertAxis(ushort index,int axis,ushort sentinel,float min,float max)
	{
		ushort lower=fixtureEnds[index*4+axis];
		ushort upper=fixtureEnds[index*4+axis+1];
		fixed (BroadPhase.Endpoint* items=endpoints.Items)
		{
			BroadPhase.Endpoint.LinkBefore(lower,items+sentinel);
			BroadPhase.Endpoint.LinkBefore(upper,items+lower);
		}
		MoveEndpoint(upper,max);
		MoveEndpoint(lower,min);
	}

	// Moves the two endpoints of an axis in the order that never makes them pass each other.
	private void MoveAxis(ushort index,int axis,float min,float max)
	{
		ushort lower=fixtureEnds[index*4+axis];
		ushort upper=fixtureEnds[index*4+axis+1];
		if(min<endpoints.Items[lower].position)
		{
			MoveEndpoint(lower,min);
			MoveEndpoint(upper,max);
		}
		else
		{
			MoveEndpoint(upper,max);
			MoveEndpoint(lower,min);
		}
	}

	private unsafe void MoveEndpoint(ushort id,float position)
	{
		fixed (BroadPhase.Endpoint* items=endpoints.Items)
		{
			BroadPhase.Endpoint* moving=items+id;
			moving->position=position;
			while(items[moving->prev].CompareTo(*moving)<0)
			{
				BroadPhase.Endpoint* passed=items+moving->prev;
				BroadPhase.Endpoint.MoveBefore(id,passed);
				OnPassed(moving,passed,true);
			}
			while(items[moving->next].CompareTo(*moving)>0)
			{
				BroadPhase.Endpoint* passed=items+moving->next;
				BroadPhase.Endpoint.MoveAfter(id,passed);
				OnPassed(moving,passed,false);
			}
		}
	}

	// An upper endpoint rising past a lower one, or a lower one sinking past an upper one, starts an overlap on
	// the axis; the opposite ends it.
	private unsafe void OnPassed(BroadPhase.Endpoint* moving,BroadPhase.Endpoint* passed,bool rising)
	{
		if(moving->isLower==passed->isLower||moving->proxyId==passed->proxyId)
			return;
		ushort a=moving->proxyId;
		ushort b=passed->proxyId;
		if(rising!=moving->isLower)
		{
			if(Overlaps(a,b))
				TryAddPair(a,b);
			return;
		}
		ushort pair=pairs.Find(a,b);
		if(pair!=NullId)
			pairs.RemoveIndex(pair);
	}

	// Whether the new bounds of the moving fixture a overlap the endpoints of b (touching counts). Its own endpoints
	// are not all in place yet: judged by them, a fixture sweeping past b would pair with it for a moment.
	private bool Overlaps(ushort a,ushort b)
	{
		AABox2 box=fixtures.Get(a).Bounds;
		BroadPhase.Endpoint[] items=endpoints.Items;
		return box.Left<=items[fixtureEnds[b*4+1]].position&&items[fixtureEnds[b*4]].position<=box.Right
			&&box.Bottom<=items[fixtureEnds[b*4+3]].position&&items[fixtureEnds[b*4+2]].position<=box.Top;
	}

	private partial struct Endpoint {
		// The lowest endpoint of a list: no fixture, minus infinity, nothing below it.
		internal static bool IsLowerSentinel(ushort a){
			BroadPhase.Endpoint endpoint=BroadPhase.endpoints.Get(a);
			return endpoint.proxyId==NullId&&endpoint.isLower&&float.IsNegativeInfinity(endpoint.position)&&endpoint.next==NullId;
		}

		// The highest endpoint of a list: no fixture, plus infinity, nothing above it.
		internal static bool IsUpperSentinel(ushort a){
			BroadPhase.Endpoint endpoint=BroadPhase.endpoints.Get(a);
			return endpoint.proxyId==NullId&&!endpoint.isLower&&float.IsPositiveInfinity(endpoint.position)&&endpoint.prev==NullId;
		}
	}
	}
	}
