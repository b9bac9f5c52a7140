/*
 * Maintains a quadtree over the X/Z plane that files each registered object, keyed by a ushort id,
 * under the smallest cell that fully holds its bounding sphere. Initialize must run first, since
 * it builds the node pool with node 0 as the root, the id pool and the per-id arrays. Add places
 * an item in the root and then calls Update, which climbs to ancestors or descends into lazily
 * created children until the sphere fits, moving the id between node item lists. CollectVisible
 * walks the same tree against a frustum, and ItemEnumerator walks node indices depth-first through
 * parent and slot links. Because the class is static and generic, each T gets its own separate
 * tree, pools and lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Geometry
{
  public static partial class SpatialIndex<T> where T : class
  {
    public const ushort FirstNode = 0;
    /// <summary>
    /// Sentinel for no node, no parent and no child; node indices must stay below it, which the
    /// MaxNodes cap on capacity keeps well clear.
    /// </summary>
    private const ushort NoNode = ushort.MaxValue;
    /// <summary>
    /// Padding added to the radius only in the quadrant tests, so an item must clear a child's
    /// edges by this much to descend; the final fit test against the current node uses the bare
    /// radius.
    /// </summary>
    private const float FitMargin = 0.01f;
    private const int MaxNodes = 1000;

    /// <summary>
    /// Taken by Add, Remove, Update and the internal lookups; AllItems and CollectVisible do not
    /// take it.
    /// </summary>
    public static readonly object SyncRoot = new object();
    private static float minCellSize;

    private static EndpointPool<CellNode> nodes;
    public static Dictionary<ushort, T> Items;
    private static IdPool ids;
    private static BoundingSphere[] itemBounds;
    /// <summary>
    /// Node currently holding each id, or NoNode when the id is not registered; Remove and Update
    /// rely on NoNode to ignore such ids.
    /// </summary>
    private static ushort[] itemNodes;
    public static readonly PriorityActionQueue Stats = new PriorityActionQueue();
    private static Storage2 storage = default(Storage2);

    private static int counter;

    /// <summary>
    /// Returns the dictionary's live value collection rather than a copy, so it reflects later
    /// changes, and enumerating it while an item is added or removed throws.
    /// </summary>
    public static IEnumerable<T> AllItems()
    {
      var values = Items.Values;

      return values;
    }

    /// <summary>
    /// Places a sphere relative to one node: 1 to 4 for a child quadrant (left/upper, left/lower,
    /// right/upper, right/lower), 0 when it fits the node but no single quadrant, and false with
    /// 255 when it does not fit the node at all.
    /// </summary>
    private static bool TryFindQuadrant(ref CellNode node,
      ref BoundingSphere sphere, out byte slot)
    {
      var radius = sphere.Radius + FitMargin;
      var x = sphere.Center.X;
      var z = sphere.Center.Z;
      // Quadrants are tried only while half the extent on some axis still exceeds minCellSize;
      // with extents 16 and minCellSize 10, 8 is not above 10 on either axis, so only slot 0 or
      // failure is possible and splitting stops.
      if (node.Bounds.Extents.X / 2f >
        minCellSize ||
        node.Bounds.Extents.Y / 2f >
        minCellSize)
      {
        var maxX = x + radius;
        var minX = x - radius;
        // With centre X at 0, a sphere at x -50 with radius 5 gives maxX -44.99, so it counts as
        // left provided minX -55.01 also lies inside Left.
        if (maxX <= node.Bounds.Center.X)
        {
          if (minX > node.Bounds.Left)
          {
            var minZ = z - radius;
            var maxZ = z + radius;
            if (minZ > node.Bounds.Center.Y &&
              maxZ < node.Bounds.Top)
            {
              slot = 1;
              return true;
            }
            if (maxZ < node.Bounds.Center.Y &&
              minZ > node.Bounds.Bottom)
            {
              slot = 2;
              return true;
            }
          }
        }
        else if (minX > node.Bounds.Center.X &&
          maxX < node.Bounds.Right)
        {
          var minZ = z - radius;
          var maxZ = z + radius;
          if (minZ > node.Bounds.Center.Y &&
            maxZ < node.Bounds.Top)
          {
            slot = 3;
            return true;
          }
          if (maxZ < node.Bounds.Center.Y && minZ >
            node.Bounds.Bottom)
          {
            slot = 4;
            return true;
          }
        }
      }

      // Reached both when the node is too small to split and when the sphere straddles a centre
      // line; the sphere must then fit this node itself.
      if (node.Bounds.Contains(x, z, sphere.Radius))
      {
        slot = 0;
        return true;
      }

      slot = 255;

      return false;
    }

    /// <summary>
    /// Node 0 is configured as a parentless root covering bounds, and minSize sets the half-extent
    /// threshold below which cells are no longer split.
    /// </summary>
    [CLSCompliant(false)]
    public static void Initialize(ushort nodeCapacity,
      ushort itemCapacity,
      ref AABox2 bounds,
      int bucketCount,
      float minSize)
    {
      nodes = new EndpointPool<CellNode>(nodeCapacity);
      ids = new IdPool(itemCapacity);

      Items = new Dictionary<ushort, T>(itemCapacity);

      Guard.Assert(nodeCapacity <= MaxNodes);
      itemBounds = new BoundingSphere[itemCapacity];
      itemNodes = new ushort[itemCapacity];

      // Every id starts unregistered, which Add asserts before filing an item.
      for (int i = 0; 
        i < itemCapacity; 
        i++)
        itemNodes[i] = NoNode;

      // The root is configured before its slot is drawn from the pool; the following Take must
      // return 0 so that FirstNode and the root index agree.
      nodes.Items[0].Configure(NoNode, CellNode.NoSlot, ref bounds);
      Stats.InitializeBuckets(bucketCount);
      minCellSize = minSize;

      Guard.Assert(0 == nodes.Take());
      // Draws one id before any item exists; it never gets a node entry, so Remove ignores it and
      // nothing here releases it.
      ids.Take();
    }

    /// <summary>
    /// The item is first filed in the root because Update needs a starting node, so the root must
    /// have room even if the item ends up deeper. The returned id is what Update and Remove expect.
    /// </summary>
    public static ushort Add(T item, ref BoundingSphere sphere)
    {
      lock (SyncRoot)
      {
        if (nodes.Items[0].ItemCount >= CellNode.MaxNodeItems)
          throw new IndexOutOfRangeException();
        var id = ids.Take();
        Items[id] = item;
        Guard.Assert(itemNodes[id] == NoNode);
        nodes.Items[0].AddItem(id);
        itemNodes[id] = 0;
        Update(id, ref sphere);

        return id;
      }
    }

    /// <summary>
    /// Acts only on a registered id, so a second Remove or an unknown id does nothing; the id goes
    /// back to the pool for reuse.
    /// </summary>
    [CLSCompliant(false)]
    public static void Remove(ushort id)
    {
      lock (SyncRoot)
      {
        var node = itemNodes[id];
        if (node != NoNode)
        {
          nodes.Items[node].RemoveItem(id);
          bool removed = Items.Remove(id);
          ids.Release(id);
          itemNodes[id] = NoNode;
        }
      }
    }

    /// <summary>
    /// Stores the sphere, then climbs while it does not fit and descends while a quadrant holds it,
    /// creating children on the way. With a root of centre (0,0), extents 100 and minCellSize 10, a
    /// radius-5 sphere at (-50,50) enters child 0 (centre (-50,50), extents 50) and stops there,
    /// straddling that child's centre lines. Returns false only for an unregistered id, whose
    /// sphere is still stored.
    /// </summary>
    [CLSCompliant(false)]
    public static bool Update(ushort id, ref BoundingSphere sphere)
    {
      lock (SyncRoot)
      {
        var node = itemNodes[id];
        var previous = node;
        itemBounds[id] = sphere;
        
        while (node != NoNode)
        {
          byte slot;
          if (TryFindQuadrant(
            ref nodes.Items[node],
            ref itemBounds[id],
            out slot))
          {
            if (slot > 0)
            {
              // TryFindQuadrant counts quadrants from 1 while child slots count from 0.
              slot--;
              node = nodes.Items[node].GetOrCreateChild(node, slot);
              continue;
            }
          }
          else
          {
            // Next holds the parent index; at the root the loop falls through and the item stays
            // there even if the sphere overflows it.
            var parent = nodes.Items[node].Next;
            if (parent != NoNode)
            {
              node = parent;
              continue;
            }
          }

          // Already in the right node, so both item lists stay as they are; for Add this happens
          // when the item stays in the root.
          if (previous != NoNode && previous == node)
          {
            return true;
          }
          
          // A full target node throws here, before the old node or itemNodes has changed.
          nodes.Items[node].AddItem(id);
          itemNodes[id] = node;
          
          if (previous != NoNode)
            nodes.Items[previous].RemoveItem(id);

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Appends ids from every node the frustum touches, testing each node's rectangle as a
    /// zero-height box at y 0. A disjoint node prunes its subtree, and once a node is wholly
    /// inside, its descendants skip the test. Item spheres are not checked, and results must have
    /// room for count to grow.
    /// </summary>
    private static unsafe void CollectVisible(bool fullyInside, ushort nodeIndex,
      ref BoundingFrustum frustum, ushort[] results, ref int count)
    {
      if (!fullyInside)
      {
        var box = nodes.Items[nodeIndex].Bounds;
        var containment = frustum.Contains(new BoundingBox(
          new Vector3(box.Left, 0f, box.Bottom),
          new Vector3(box.Right, 0f, box.Top)));
        switch (containment)
        {
          case ContainmentType.Intersects:
            break;
          case ContainmentType.Disjoint:
            return;
          case ContainmentType.Contains:
            fullyInside = true;
            break;
        }
      }

      var itemCount = nodes.Items[nodeIndex].ItemCount;
      if (itemCount > 0)
      {

        fixed (ushort* data = &nodes.Items[nodeIndex].ItemList.Data)
        {
          for (var i = 0; i < itemCount; i++)
          {
            var id = data[i];
            results[count++] = id;
          }
        }
      }

      // Children are visited in slot order; empty slots hold NoNode.
      fixed (ushort* data = &nodes.Items[nodeIndex].Children.Data)
      {
        if (data[0] != NoNode)
        {
          CollectVisible(fullyInside, data[0],
            ref frustum, results, ref count);
        }

        if (data[1] != NoNode)
        {
          CollectVisible(fullyInside, data[1],
            ref frustum, results, ref count);
        }

        if (data[2] != NoNode)
        {
          CollectVisible(fullyInside, data[2],
            ref frustum, results, ref count);
        }

        if (data[3] != NoNode)
        {
          CollectVisible(fullyInside, data[3],
            ref frustum, results, ref count);
        }
      }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that is not registered; TryGet is the non-throwing
    /// form.
    /// </summary>
    internal static T Get(ushort id)
    {
      lock (SyncRoot)
        return Items[id];
    }

    internal static bool TryGet(ushort id, out T item)
    {
      lock (SyncRoot)
        return Items.TryGetValue(id, out item);
    }

    internal static int ItemCount()
    {
      lock (SyncRoot)
        return Items.Count;
    }

    private partial struct CellNode : IEnumerable<ushort>, IEnumerable
    {
      /// <summary>
      /// ItemArray's 128 bytes hold exactly this many ushort ids.
      /// </summary>
      public const int MaxNodeItems = 64;
      public const byte NoSlot = 255;
      
      public AABox2 Bounds;
      public ushort Next;
      /// <summary>
      /// Position of this node in its parent's Children; the struct does not store its own index,
      /// so this slot is how it is found.
      /// </summary>
      public byte Slot;
      
      /// <summary>
      /// Four child indices in an 8-byte block, reached by pointer from Data; slots 0 to 3 are
      /// left/upper, left/lower, right/upper and right/lower.
      /// </summary>
      public ChildArray Children;

      /// <summary>
      /// Count of filled child slots, kept by GetOrCreateChild and RemoveChild.
      /// </summary>
      public byte UsedChildren;
      public ItemArray ItemList;
      public byte ItemCount;

      public unsafe void Configure(ushort parent, byte slot,
        ref AABox2 bounds)
      {
        Next = parent;
        Slot = slot;
        Bounds = bounds;
        
        fixed (ushort* data = &Children.Data)
        {
          var first = data;
          var second = data + 1;
          var third = data + 2;
          var fourth = data + 3;
          *fourth = NoNode;
          *first = *second =
            *third = NoNode;
        }
      }

      /// <summary>
      /// Returns the child's node to the pool and clears its slot; if this node is then left with
      /// no children and no items and has a parent, it removes itself from that parent in turn, so
      /// empty branches are pruned upward but the root is never released.
      /// </summary>
      private unsafe void RemoveChild(ref CellNode child)
      {
        fixed (ushort* data = &Children.Data)
        {
          var childIndex =
            data[child.Slot];
          nodes.Release(childIndex);
          data[child.Slot] =
            NoNode;
          child.Slot = NoSlot;

          UsedChildren--;

          if (UsedChildren == 0 && Next != NoNode && ItemCount == 0)
          {
            nodes.Items[Next].RemoveChild(ref this);
            Next = NoNode;
          }
        }
      }

      /// <summary>
      /// self is this node's own index, which the new child records as its parent.
      /// </summary>
      internal unsafe ushort GetOrCreateChild(ushort self, byte slot)
      {
        fixed (ushort* data = &Children.Data)
        {
          if (data[slot] ==
              NoNode)
          {
            UsedChildren++;
            data[slot] =
              CreateChild(self, slot);
          }

          return data[slot];
        }
      }

      /// <summary>
      /// Halves the parent's extents and shifts the centre by them in the sign direction; parent
      /// centre (0,0), extents (100,100) and signs (-1,+1) give centre (-50,50) and extents
      /// (50,50).
      /// </summary>
      private static void ComputeChildBounds(out AABox2 result,
        ref CellNode parent, float signX, float signY)
      {
        result = new AABox2();

        var extents =
          parent.Bounds.Extents;
        extents.X *= 0.5f * signX;
        extents.Y *= 0.5f * signY;

        result.Center =
          parent.Bounds.Center +
          extents;

        extents.X = Math.Abs(extents.X);
        extents.Y = Math.Abs(extents.Y);
        result.Extents = extents;
      }

      public ushort CreateChild(ushort parent,
        byte slot)
      {
        var index = nodes.Take();
        AABox2 bounds;
        // This slot order must match TryFindQuadrant's quadrant numbers minus one.
        switch (slot)
        {
          case 0:
            ComputeChildBounds(out bounds,
              ref nodes.Items[parent], -1,
              1);
            break;

          case 1:
            ComputeChildBounds(out bounds,
              ref nodes.Items[parent], -1,
              -1);
            break;

          case 2:
            ComputeChildBounds(out bounds,
              ref nodes.Items[parent], 1,
              1);
            break;

          case 3:
            ComputeChildBounds(out bounds,
              ref nodes.Items[parent], 1,
              -1);
            break;

          default:
            throw new Exception();
        }
        nodes.Items[index]
          .Configure(parent, slot,
            ref bounds);

        return index;
      }

      internal unsafe void AddItem(ushort id)
      {
        if (ItemCount >= MaxNodeItems)
          throw new IndexOutOfRangeException();

        fixed (ushort* data = &ItemList.Data)
          data[ItemCount++] = id;
      }

      /// <summary>
      /// Enumerates the node indices below this node, not item ids; the node's own index is looked
      /// up through its parent's child slot, and a parentless node is treated as the root.
      /// </summary>
      unsafe IEnumerator<ushort> IEnumerable<ushort>.GetEnumerator()
      {
        if (Next == NoNode)
          return new ItemEnumerator(FirstNode);

        fixed (ushort* data = &nodes.Items[Next].Children.Data)
          return new ItemEnumerator(data[Slot]);
      }

      unsafe IEnumerator IEnumerable.GetEnumerator()
      {
        if (Next == NoNode)
          return new ItemEnumerator(FirstNode);

        fixed (ushort* data = &nodes.Items[Next].Children.Data)
          return new ItemEnumerator(data[Slot]);
      }

      [StructLayout(LayoutKind.Sequential, Size = 2 * 4)]
      [System.Runtime.CompilerServices.UnsafeValueTypeAttribute]
      public struct ChildArray
      {
        public ushort Data;
      }

      [StructLayout(LayoutKind.Sequential, Size = 128 * 1)]
      [System.Runtime.CompilerServices.UnsafeValueTypeAttribute]
      public struct ItemArray
      {
        public ushort Data;
      }
    }

    /// <summary>
    /// Walks the subtree under start depth-first in pre-order, yielding node indices but not start
    /// itself, without a stack: after a node's four slots it returns to the parent and resumes at
    /// the slot after its own.
    /// </summary>
    public struct ItemEnumerator : IEnumerator<ushort>, IEnumerator, IDisposable
    {
      private ushort start;
      private ushort current;
      private int index;

      [CLSCompliant(false)]
      public ItemEnumerator(ushort node)
      {
        start = node;
        current = node;
        index = -1;
      }

      /// <summary>
      /// Setting current to NoNode makes later MoveNext calls return false at once.
      /// </summary>
      public void Dispose()
      {
        start = NoNode;
        current = NoNode;
        GC.SuppressFinalize(this);
      }

      public ushort Current
      {
        get { return current; }
      }

      object IEnumerator.Current
      {
        get { return current; }
      }

      public unsafe bool MoveNext()
      {
        // With start 0 holding childless nodes 5 in slot 0 and 7 in slot 2, this yields 5, climbs
        // back to 0 at slot 1, yields 7, climbs back again, finishes slot 3 of start and stops.
        for (index++; current != NoNode; index++)
        {
          if (index >= 4)
          {
            if (current == start || nodes.Items[current].Next ==
                NoNode)
              return false;

            // index becomes the slot just finished, and the loop's increment moves on to the next
            // sibling.
            index =
              nodes.Items[current]
                .Slot;
            current =
              nodes.Items[current]
                .Next;
            continue;
          }

          fixed (ushort* data = &nodes.Items[current].Children.Data)
          {
            var child = data[index];

            if (child != NoNode)
            {
              current = child;
              index = -1;
              return true;
            }
          }
        }

        return false;
      }

      public void Reset()
      {
        index = -1;
        current = start;
      }
    }

    /// <summary>
    /// Holds fixed blocks of 1000 ushorts and 1000 bools, matching MaxNodes in length.
    /// </summary>
    private struct Storage2
    {
      public ItemBlock Items;
      public FlagBlock Flags;

      [StructLayout(LayoutKind.Sequential, Size = 2 * 1000)]
      [System.Runtime.CompilerServices.UnsafeValueTypeAttribute]
      public struct ItemBlock
      {
        public ushort Data;
      }

      [StructLayout(LayoutKind.Sequential, Size = 1000)]
      [System.Runtime.CompilerServices.UnsafeValueTypeAttribute]
      public struct FlagBlock
      {
        public bool Data;
      }
    }
  }
}
