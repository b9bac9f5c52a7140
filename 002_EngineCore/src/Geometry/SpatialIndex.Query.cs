using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
  public static partial class SpatialIndex<T> where T : class
  {
    /// <summary>
    /// Appends to results, from count on, the ids of the items in the cells the frustum reaches.
    /// </summary>
    public static void Query(ref BoundingFrustum frustum, ushort[] results,
      ref int count)
    {
      lock (SyncRoot)
        CollectVisible(false, FirstNode, ref frustum, results, ref count);
    }

    private partial struct CellNode
    {
      /// <summary>
      /// Takes the item out of the cell; a cell left empty and childless leaves its parent.
      /// </summary>
      internal unsafe void RemoveItem(ushort id)
      {
        fixed (ushort* data = &ItemList.Data)
        {
          for (var i = 0; i < ItemCount; i++)
          {
            if (data[i] != id)
              continue;

            data[i] = data[--ItemCount];
            break;
          }
        }

        if (ItemCount == 0 && UsedChildren == 0 && Next != NoNode)
        {
          nodes.Items[Next].RemoveChild(ref this);
          Next = NoNode;
        }
      }
    }
  }
}
