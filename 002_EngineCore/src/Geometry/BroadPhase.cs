/*
 * Keeps scene nodes in a handle table with room for 500 entries and stores colliding index pairs
 * in a slot allocator, which reports each added or removed pair to subscribers as the resolved
 * nodes. AddFixture, QueueMove and the moved handler push node indices into fixed inline ushort
 * buffers. Each also stores a one-based position on the node's Pivot, so a nonzero value means the
 * node is already queued. ProcessBuffers drains the queued buffer, sorts endpoints, then drains
 * the added buffer. Endpoints live in one static pool shared by every instance and are chained per
 * axis through prev/next pool indices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
namespace Geometry {
public sealed partial class BroadPhase : System.IDisposable {
/// <summary>
/// Marks an empty prev/next link and the proxy id of the four bound endpoints.
/// </summary>
public const ushort NullId = 65535;
public const float Origin = 0f;
/// <summary>
/// Sets the slot count of every FixedBuffers member: 500 ushorts, or 1000 bytes each.
/// </summary>
private const int MaxFixtures=500;
private const int BlockSize = 128;
private ushort pendingCount;
private ushort moveCount;
private ushort freeCount;
/// <summary>
/// Counts entries in pendingBuffer, which QueueMove fills; pendingCount is only read in this code.
/// </summary>
private ushort queuedCount;
/// <summary>
/// Kept in a field so Dispose can detach this same delegate from each node's Destroyed event.
/// </summary>
private readonly Physical2DAction movedHandler;
private System.Action<SceneNode, SceneNode> pairAdded;
private System.Action<SceneNode, SceneNode> pairRemoved;
private bool flag;
public delegate void PairCallback(SceneNode physicalA, SceneNode physicalB);
/// <summary>
/// Guards the buffers and counters written by OnFixtureMoved, AddFixture and QueueMove, and the
/// freeCount reset in Dispose.
/// </summary>
private object syncRoot =new object();
private readonly SlotAllocator<BroadPhase> pairs=new SlotAllocator<BroadPhase>();
/// <summary>
/// Allocated from the static pool when the instance is built, with no owning fixture and infinite
/// positions.
/// </summary>
private readonly ushort lowerX = BroadPhase.Endpoint.Allocate(NullId,float.NegativeInfinity,true );
private readonly ushort upperX = BroadPhase.Endpoint.Allocate(NullId,float.PositiveInfinity,false  );
private readonly ushort lowerY = BroadPhase.Endpoint.Allocate(NullId,float.NegativeInfinity,true  );
private readonly ushort upperY = BroadPhase.Endpoint.Allocate(NullId,float.PositiveInfinity,false  );
private ManagedHandleTable<SceneNode> fixtures = new ManagedHandleTable<SceneNode>(500);
private FixedBuffers buffers = default(FixedBuffers);
/// <summary>
/// Each nested struct declares one ushort but reserves MaxFixtures*2 bytes, so taking the address
/// of Element and indexing from it gives a 500-slot array stored inline in the object.
/// </summary>
private struct FixedBuffers {
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct MoveBuffer {
public ushort Element;
}
public MoveBuffer moveBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct FreeBuffer {
public ushort Element;
}
public FreeBuffer freeBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct PendingBuffer {
public ushort Element;
}
public PendingBuffer pendingBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct PairBuffer {
public ushort Element;
}
public PairBuffer pairBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct OverlapBuffer {
public ushort Element;
}
public OverlapBuffer overlapBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct QueryBuffer {
public ushort Element;
}
public QueryBuffer queryBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct SortBuffer {
public ushort Element;
}
public SortBuffer sortBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct StackBuffer {
public ushort Element;
}
public StackBuffer stackBuffer;
[StructLayout( LayoutKind.Sequential, Size =MaxFixtures*sizeof(ushort))]
[System.Runtime.CompilerServices.UnsafeValueType]
public struct ListBuffer {
public ushort Element;
}
public ListBuffer listBuffer;
}
/// <summary>
/// Static, so endpoints of all BroadPhase instances draw from one pool of 2500.
/// </summary>
private static EndpointPool<BroadPhase.Endpoint> endpoints = new EndpointPool<BroadPhase.Endpoint>(2500);
	public int PendingCount(){
		return pendingCount;
	}

	public int MoveCount(){
		return moveCount;
	}

	public int FreeCount(){
		return freeCount;
	}

	public int PairCount(){
		return pairs.Count;
	}

	/// <summary>
	/// Subscribes the pair events before any pair can exist. It then links each axis's upper
	/// endpoint to its lower one through next/prev, with the pool array pinned while doing so.
	/// </summary>
	public unsafe BroadPhase()
	{
		movedHandler =new Physical2DAction(OnFixtureMoved);
		pairs.SubscribeAllocated(OnPairAdded);
		pairs.SubscribeReleased(OnPairRemoved);
		fixed (BroadPhase.Endpoint* items=endpoints.Items)
		{
			items[lowerX].prev=upperX;
			items[upperX].next=lowerX;
			items[lowerY].prev=upperY;
			items[upperY].next=lowerY;
		}
	}

	/// <summary>
	/// The state object turns the allocator's index pairs into nodes before calling the caller's
	/// callback.
	/// </summary>
	public void ForEachPair(BroadPhase.PairCallback a)
	{
		BroadPhase.PairCallbackState state =  new BroadPhase.PairCallbackState();
		state.callback = a;
		state.owner = this;
		pairs.ForEach(state.InvokeCallback);
	}
	private sealed class PairCallbackState {
		public BroadPhase owner;
		public BroadPhase.PairCallback callback;
		public PairCallbackState(){
		}
		public void InvokeCallback(ushort  a,ushort  b)
		{
			SceneNode nodeA = owner.fixtures.Get(a);
			SceneNode nodeB = owner.fixtures.Get(b);
			callback( nodeA, nodeB);
		}
	}

	/// <summary>
	/// Only checks whether the pair is stored; no bounds are compared here.
	/// </summary>
	public bool TestOverlap( SceneNode a,SceneNode b)
	{
		ushort indexA=a.Index;
		ushort indexB=b.Index;
		return pairs.Contains(indexA,indexB);
	}

	/// <summary>
	/// Lock-free add: if another thread changed pairAdded between the read and the exchange,
	/// CompareExchange returns the new value and the loop combines again against it.
	/// </summary>
	public void AddPairAddedHandler(System.Action<SceneNode, SceneNode> handler)
	{
		System.Action<SceneNode, SceneNode> current=pairAdded;
		System.Action<SceneNode, SceneNode> expected;
		do {
			expected=current;
			System.Action<SceneNode, SceneNode> combined=(System.Action<SceneNode, SceneNode>)System.Delegate.Combine(expected,handler);
			current = System.Threading.Interlocked.CompareExchange(ref  pairAdded, combined, expected);
		}while(current!=expected);
	}

	/// <summary>
	/// Delegate.Remove gives null once the last handler is gone, which leaves OnPairAdded with
	/// nothing to raise.
	/// </summary>
	public void RemovePairAddedHandler(System.Action<SceneNode, SceneNode> handler)
	{
		System.Action<SceneNode, SceneNode> current=pairAdded;
		System.Action<SceneNode, SceneNode> expected;
		do {
			expected=current;
			System.Action<SceneNode, SceneNode> remaining=(System.Action<SceneNode, SceneNode>)System.Delegate.Remove(expected,handler);
			current = System.Threading.Interlocked.CompareExchange(ref  pairAdded, remaining, expected);
		}while(current!=expected);
	}

	/// <summary>
	/// Same retry scheme as AddPairAddedHandler, written as a while(true) loop with a break.
	/// </summary>
	public void AddPairRemovedHandler(System.Action<SceneNode, SceneNode> handler)
	{
		System.Action<SceneNode, SceneNode> current=pairRemoved;
		while(true){
			System.Action<SceneNode, SceneNode> expected=current;
			System.Action<SceneNode, SceneNode> combined=(System.Action<SceneNode, SceneNode>)System.Delegate.Combine(expected,handler);
			current = System.Threading.Interlocked.CompareExchange(ref  pairRemoved, combined, expected);
			if(current==expected){
				break;
			}
		}
	}

	public void RemovePairRemovedHandler(System.Action<SceneNode, SceneNode> handler)
	{
		System.Action<SceneNode, SceneNode> current=pairRemoved;
		System.Action<SceneNode, SceneNode> expected;
		do {
			expected=current;
			System.Action<SceneNode, SceneNode> remaining=(System.Action<SceneNode, SceneNode>)System.Delegate.Remove(expected,handler);
			current = System.Threading.Interlocked.CompareExchange(ref  pairRemoved, remaining, expected);
		}while(current!=expected);
	}

	/// <summary>
	/// Reads the field once into a local so a concurrent removal cannot null it between the check
	/// and the call.
	/// </summary>
	private void OnPairAdded(ushort  a,ushort  b)
	{
		System.Action<SceneNode, SceneNode> handler=pairAdded;
		if(handler!=null){
			SceneNode nodeA=fixtures.Get(a);
			SceneNode nodeB=fixtures.Get(b);
			handler(nodeA,nodeB);
		}
	}

	private void OnPairRemoved(ushort  a,ushort  b)
	{
		System.Action<SceneNode, SceneNode> handler=pairRemoved;
		if(handler!=null){
			SceneNode nodeA=fixtures.Get(a);
			SceneNode nodeB=fixtures.Get(b);
			handler(nodeA,nodeB);
		}
	}

	/// <summary>
	/// MoveIndex stores the slot plus one, so zero means "not in the move buffer". For example,
	/// with moveCount 0 the node goes in slot 0 and MoveIndex becomes 1, so a second move before
	/// draining is ignored.
	/// </summary>
	private unsafe void OnFixtureMoved(SceneNode a)
	{
		lock(syncRoot){
			if(a.Pivot.MoveIndex!=0)
			{
				return;
			}
			fixed (ushort* moveSlots = &buffers.moveBuffer.Element){
				ushort slot;moveSlots[slot=moveCount]=a.Index;moveCount=(ushort)(slot+1);}
			a.Pivot.MoveIndex=moveCount;
		}
	}
	
	/// <summary>
	/// Attaches under the fixtures lock, then records the new index in the free buffer under
	/// syncRoot. FreeIndex is the one-based slot, taken after the increment.
	/// </summary>
	public unsafe void AddFixture(SceneNode a)
	{
		ushort index=NullId;
		lock(fixtures){
			index=fixtures.Attach(a);
		}
		
		lock(syncRoot){
			fixed (ushort* freeSlots = &buffers.freeBuffer.Element){
				ushort slot;freeSlots[slot=freeCount]=index;freeCount=(ushort)(slot+1);}
			// The node counts as not inserted until the buffers are processed, so ReportPairs
			// skips it.
			a.Pivot.IsInserted=false;
			a.Pivot.FreeIndex=freeCount;
			a.Pivot.MoveIndex=0;
			a.Pivot.QueueIndex=0;
		}
	}
	
	/// <summary>
	/// Same one-based scheme as OnFixtureMoved, but using QueueIndex and the pending buffer.
	/// </summary>
	public unsafe void QueueMove(SceneNode a)
	{
		lock(syncRoot){
			if(a.Pivot.QueueIndex!=0)
			{
				return;
			}
			fixed (ushort* pendingSlots = &buffers.pendingBuffer.Element){
				ushort slot;pendingSlots[slot=queuedCount]=a.Index;queuedCount=(ushort)(slot+1);}
			a.Pivot.QueueIndex=queuedCount;
		}
	}
	
	/// <summary>
	/// Adds a pair only when the filter allows it, the indices differ, and the pair is not already
	/// stored, so no duplicate or self pair is added.
	/// </summary>
	private void TryAddPair(ushort  a,ushort  b)
	{
		if(CollisionFilter.ShouldCollide(a,b))
		{
			if(a!=b)
			{
				if(!pairs.Contains(a,b))
				{
					pairs.Add(a,b);
				}
			}
		}
	}
	/// <summary>
	/// Checks every pair of inserted nodes by brute force, taking j &gt; i so each pair is visited
	/// once. It asserts that the filter result matches whether the pair is stored, and passes that
	/// result to the callback.
	/// </summary>
	internal void ReportPairs(System.Action<bool, SceneNode, SceneNode> a){
		// Stops one early because the inner loop starts at i+1.
		for (int i = 0; i <  MaxFixtures - 1 ; ++ i)
		{
			SceneNode nodeA=fixtures.items[i];
			if(nodeA!=null)
			{
				if(!nodeA.Pivot.IsInserted)
					continue;
				ushort indexA=nodeA.Index;
				for(int j =  i+1; j <  MaxFixtures; ++ j)
				{
					SceneNode nodeB=fixtures.items[j];
					if(nodeB!=null)
					{
						if(!nodeB.Pivot.IsInserted)
							continue;
						
						ushort indexB=nodeB.Index;
						bool  shouldCollide=CollisionFilter.ShouldCollide(indexA,indexB);
						Guard.Assert(shouldCollide==pairs.Contains(indexA,indexB));
						if(a!=null)
						{
							SceneNode first=fixtures.Get(indexA);
							SceneNode second=fixtures.Get(indexB);
							a(shouldCollide,first,second);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Queued moves are flushed before sorting, and newly added fixtures only after the sort.
	/// </summary>
	public void ProcessBuffers()
	{
		while(queuedCount>0)
			FlushQueued();
		SortEndpoints();
		while(freeCount>0)
			FlushAdded();
	}
	
	/// <summary>
	/// Clears all pairs, detaches handlers and zeroes every Pivot index so nodes look unqueued and
	/// uninserted.
	/// </summary>
	public void Dispose()
	{
		pairs.FreeAll();for(int i=0;i<MaxFixtures;++i){
			SceneNode node=fixtures.items[i];
			if(node!=null)
			{
				node.Destroyed -= movedHandler;
				node.Pivot.IsInserted=false;
				node.Pivot.MoveIndex=0;
				node.Pivot.FreeIndex=0;
				node.Pivot.QueueIndex=0;
			}
		}
		moveCount=0;
		// ReleaseChain only clears links by walking prev; the pool slots are not returned here.
		BroadPhase.Endpoint.ReleaseChain(lowerX);
		BroadPhase.Endpoint.ReleaseChain(lowerY);
		BroadPhase.Endpoint.ReleaseChain(upperX);
		BroadPhase.Endpoint.ReleaseChain(upperY);
		lock(syncRoot){
			freeCount=0;}
		System.GC.SuppressFinalize(this);
	}
	
	/// <summary>
	/// True only if all four bound endpoints still pass the sentinel checks.
	/// </summary>
	public bool HasValidBounds()
	{
		if(BroadPhase.Endpoint.IsLowerSentinel(lowerX))
			if(BroadPhase.Endpoint.IsLowerSentinel(lowerY))
				if(BroadPhase.Endpoint.IsUpperSentinel(upperX))
				if(BroadPhase.Endpoint.IsUpperSentinel(upperY))return true;
		
		
		return false;
	}
	private partial struct Endpoint:System.IComparable<BroadPhase.Endpoint> {
		internal ushort id;
		internal ushort prev;
		internal ushort next;
		internal ushort proxyId;
		internal float position;

		public bool isLower;

		/// <summary>
		/// Splices the endpoint in after ptrN. ptrN-&gt;next is read into the new endpoint before
		/// being overwritten, so the old successor's prev can still be fixed afterwards.
		/// </summary>
		internal static unsafe void LinkAfter(ushort  aIn,BroadPhase.Endpoint* ptrN){
			ushort index=aIn;
			fixed (BroadPhase.Endpoint* ptrA = &BroadPhase.endpoints.Items[index]){
				ptrA->prev=ptrN->id;
				ptrA->next=ptrN->next;
				ptrN->next=index;
				BroadPhase.endpoints.Items[ptrA->next].prev=index;}}

		/// <summary>
		/// Mirror of LinkAfter: copies ptrN-&gt;prev first, then repoints both neighbours at the
		/// new endpoint.
		/// </summary>
		internal static unsafe void LinkBefore(ushort  aIn,BroadPhase.Endpoint* ptrN){	
			ushort index=aIn;
			fixed (BroadPhase.Endpoint* ptrA = &BroadPhase.endpoints.Items[index]){
				ptrA->prev=ptrN->prev;
				ptrA->next=ptrN->id;
				ptrN->prev=index;
				BroadPhase.endpoints.Items[ptrA->prev].next=index;}}

		/// <summary>
		/// Joins the two neighbours and resets the endpoint's own links to NullId. Both neighbours
		/// are looked up in the pool, so the endpoint must currently be linked.
		/// </summary>
		internal static unsafe void Unlink(ushort  aIn){	
			ushort index=aIn;
			fixed (BroadPhase.Endpoint* ptrA = &BroadPhase.endpoints.Items[index]){
				fixed (BroadPhase.Endpoint* ptrPrev = &BroadPhase.endpoints.Items[ptrA->prev]){
					fixed (BroadPhase.Endpoint* ptrNext=&BroadPhase.endpoints.Items[ptrA->next]){
						ptrPrev->next=ptrA->next;
						ptrNext->prev=ptrA->prev;
						ptrA->next=NullId;
						ptrA->prev=NullId;
					}
				}
			}
		}
		/// <summary>
		/// Unlinking first keeps the endpoint from appearing twice in the chain.
		/// </summary>
		internal static unsafe void MoveBefore(ushort  aIn,BroadPhase.Endpoint* ptrN){	
			ushort index=aIn;
			Unlink(index);
			LinkBefore(index,ptrN);
		}
		internal static unsafe void MoveAfter(ushort  aIn,BroadPhase.Endpoint* ptrN){	
			ushort index=aIn;
			Unlink(index);
			LinkAfter(index,ptrN);
		}

		/// <summary>
		/// Walks backward through prev from the given endpoint, clearing links until it reaches a
		/// NullId prev.
		/// </summary>
		internal static void ReleaseChain(ushort  a){
			ushort current=a;
			do {
				ref BroadPhase.Endpoint endpoint=ref BroadPhase.endpoints.Items[current];
				current=endpoint.prev;
				endpoint.next=NullId;
				endpoint.prev=NullId;
			} while(current!=NullId);
		}
			
		/// <summary>
		/// Stores the pool index as id and leaves the endpoint unlinked; a is the proxy id, b the
		/// position, and c whether it is a lower endpoint.
		/// </summary>
		internal static unsafe ushort Allocate(ushort a,float  b, bool c)
		{
			ushort result = endpoints.Allocate();
			fixed (BroadPhase.Endpoint* ptrAt=&BroadPhase.endpoints.Items[result]){
				(ptrAt)->id=result;
				(ptrAt)->proxyId=a;
				(ptrAt)->position=b;
				(ptrAt)->isLower=c;
				ushort none=NullId;
				(ptrAt)->prev=none;
				(ptrAt)->next=none;}

			return result;
		}
		/// <summary>
		/// Clears the proxy id before returning the slot to the pool.
		/// </summary>
		internal static unsafe void Free(ushort  a){
			fixed (BroadPhase.Endpoint* ptrAt=&BroadPhase.endpoints.Items[a]){
				(ptrAt)->proxyId=NullId;}
			BroadPhase.endpoints.Release(a);
		}

		/// <summary>
		/// Orders by position first. At equal positions a lower endpoint sorts before an upper one,
		/// so bounds touching at 3.0 put the lower endpoint first. Remaining ties fall back to hash
		/// codes.
		/// </summary>
		public int CompareTo(BroadPhase.Endpoint other)
		{
			if (position < other.position)
				return -1;
			if (position > other.position)
				return 1;
			if (Equals(other))
				return 0;
			bool a = this.isLower;
			if (a != other.isLower)
			{
				if (a)
					return -1;
				return 1;
			}

			return GetHashCode().CompareTo(other.GetHashCode());
		}
	}
	}
	}
