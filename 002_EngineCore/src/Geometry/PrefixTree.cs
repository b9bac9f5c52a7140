/*
 * Keeps per-frame rendering state and a generic tree that files entries into nodes chosen by a
 * pluggable factory. Renderer owns one TransformState, and Render raises the Rendering event with
 * itself. PrefixTree routes each entry down from the root (Add) or from its recorded node
 * (Replace), creating child nodes on demand. A key-to-location map tracks the node that holds each
 * entry, and removals prune empty leaf nodes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry {
  public sealed class ShaderParams {
    public Vector4 AmbientColor = new Vector4(0, 0, 0, 0);
    public Vector4 DiffuseColor = new Vector4(0, 0, 0, 0);
  }
  public sealed class TransformState {
    public Matrix World;
    public Matrix View;
    public Matrix WorldView;
    public GameTime Time;
    public ShaderParams Params
      = new ShaderParams();
    public void ComposeWorld()
      => WorldView
      = World * View;
  }
  public sealed class Renderer {
    private TransformState state
      = new TransformState();
    public TransformState State
      => state;
    public GraphicsDevice Device;
    /// <summary>
    /// Starts with an empty handler so Render can raise the event without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event System.Action<Renderer>
      Rendering = (renderer) => {};
    public void Render()
      => Rendering(this);
  }
  public class PrefixTree<TNodeKey, TContainer, TEntryKey, TEntry> {
    /// <summary>
    /// Walks a subtree depth-first in pre-order, yielding the starting node first and stopping when
    /// it climbs back to that node, even if that node has a parent.
    /// </summary>
    public sealed class NodeEnumerator
      : System.Collections.Generic.IEnumerator<Node> {
      private Node root;
      private Node current;
      private int index;
      public NodeEnumerator(Node root) {
        this.root = root;
        Reset();
      }
      public void Dispose() {
        root = null;
        current = null;
        System.GC.SuppressFinalize(this);
      }
      public Node Current {
        get { return current; }
      }
      object System.Collections.IEnumerator.Current
        => current;
      /// <summary>
      /// index is the next child slot to try, and -1 means current was just yielded. After Reset
      /// index is -2, so the first call raises it to -1 and yields root, and the second raises it
      /// to 0 and scans root's children.
      /// </summary>
      public bool MoveNext() {
        if (++index < 0)
          return current != null;
        while (current != null) {
          if (
            current.children == null
            || index >= current.children.Length
          ) {
            // depth serves here and in DetachChild as the node's slot in its parent's array, so
            // adding one after moving up resumes at the next sibling; CreateChild must give a
            // child depth equal to its index.
            index = current.depth;
            if (
              current != root
              && current.parent != null
            ) {
              current = current.parent;
              ++index;
              continue;
            }
            current = null;
            break;
          }
          var child = current.children[index];
          if (child != null) {
            current = child;
            index = -1;
            return true;
          }
          ++index;
        }
        return false;
      }
      public void Reset() {
        index = -2;
        current = root;
      }
    }
    public sealed class Node
      : System.Collections.Generic.IEnumerable<Node> {
      public readonly TNodeKey Key;
      internal Node parent;
      internal int depth;
      internal int childCount;
      internal Node[] children;
      internal System.Collections.Generic.Dictionary<TEntryKey, TEntry> entries
        = new System.Collections.Generic.Dictionary<TEntryKey, TEntry>();
      public Node(Node parent, int depth, TNodeKey key) {
        this.parent = parent;
        this.depth = depth;
        Key = key;
      }
      public System.Collections.Generic.IEnumerable<TEntry> EntryValues
        => entries.Values;
      public System.Collections.Generic.IEnumerable<Node> ChildNodes
        => System.Linq.Enumerable.Where(children ?? new Node[0], child => child != null);
      /// <summary>
      /// Once this node has no children left, a non-root node drops its array and, if it also has
      /// no entries, unlinks itself, so pruning climbs until a node still holds something or the
      /// root is reached.
      /// </summary>
      private void DetachChild(Node child) {
        children[child.depth] = null;
        --childCount;
        if (childCount == 0
            && parent != null) {
          children = null;
          if (entries.Count == 0) {
            parent.DetachChild(this);
            parent = null;
          }
        }
      }
      public void RemoveEntry(TEntryKey key) {
        entries.Remove(key);
        if (childCount == 0
            && entries.Count == 0
            && parent != null) {
          parent.DetachChild(this);
          parent = null;
        }
      }
      System.Collections.Generic.IEnumerator<Node>
        System.Collections.Generic.IEnumerable<Node>.GetEnumerator()
        => new NodeEnumerator(this);
      System.Collections.IEnumerator
      System.Collections.IEnumerable.GetEnumerator()
        => new NodeEnumerator(this);
    }
    /// <summary>
    /// TryDescend returns true with a 1-based child index to go down, true with zero or less to
    /// keep the entry at this node, and false to retry from the parent.
    /// </summary>
    public interface INodeFactory {
      int GetBranchCount();
      bool TryDescend(Node node, TContainer container, out int index);
      Node CreateChild(Node node, int index);
    }
    public delegate bool ContainerResolver(
        TEntry entry, out TContainer container);
    public delegate TEntryKey KeyResolver(TEntry entry);
    private Node root;
    public Node Root
      => root;
    private ContainerResolver containerResolver;
    private KeyResolver keyResolver;
    private INodeFactory factory;
    /// <summary>
    /// Reads its inputs from the current* fields, so Add and Replace set them first. Returns false
    /// only for a null start node, since every pass otherwise continues or returns true.
    /// </summary>
    public bool InsertNode(Node node) {
      while (node != null) {
        int index;
        if (factory.TryDescend(node, currentContainer, out index)) {
          // Example: index 3 selects slot 2; the array is allocated at GetBranchCount slots on
          // first use.
          if (index > 0) {
            --index;
            if (node.children == null)
              node.children = new Node[factory.GetBranchCount()];
            if (node.children[index] == null) {
              node.childCount++;
              node.children[index] = factory.CreateChild(node, index);
            }
            node = node.children[index];
            continue;
          }
        } else if (node.parent != null) {
          node = node.parent;
          continue;
        }
        // Landing back on the node that already holds the entry overwrites it in place instead of
        // adding and then removing.
        if (previousNode != null) {
          if (previousNode == node) {
            node.entries[currentKey] = currentEntry;
            resultNode = node;
            return true;
          }
        }
        // Adding before removing from the old node means pruning started by RemoveEntry stops here
        // if this node is an ancestor, since it now holds an entry.
        node.entries.Add(currentKey, currentEntry);
        resultNode = node;
        if (previousNode != null) {
          previousNode.RemoveEntry(currentKey);
        }
        return true;
      }
      return false;
    }
    /// <summary>
    /// Clears the per-call fields so the tree keeps no reference to the last entry handled.
    /// </summary>
    private void ClearCurrent() {
      currentEntry = default(TEntry);
      currentContainer = default(TContainer);
      currentKey = default(TEntryKey);
      previousNode = null;
      resultNode = null;
    }
    /// <summary>
    /// The key must not already be tracked, since locations.Add throws on duplicates.
    /// </summary>
    public void Add(TEntry entry) {
      currentEntry = entry;
      containerResolver(entry, out currentContainer);
      currentKey = keyResolver(entry);
      previousNode = null;
      resultNode = null;
      if (!InsertNode(root)) {
        throw new System.Exception();
      }
      var location = new EntryLocation(entry, resultNode);
      locations.Add(currentKey, location);
      ClearCurrent();
    }
    /// <summary>
    /// Starts from the entry's recorded node so TryDescend can move it deeper or climb toward the
    /// root, then records the node it ends up in.
    /// </summary>
    public void Replace(TEntry entry) {
      currentEntry = entry;
      containerResolver(entry, out currentContainer);
      currentKey = keyResolver(entry);
      resultNode = null;
      EntryLocation location;
      if (!locations.TryGetValue(currentKey, out location)) {
        throw new System.Exception();
      }
      previousNode = location.Node;
      if (!InsertNode(location.Node))
        throw new System.Exception();
      location.Node = resultNode;
      ClearCurrent();
    }
    public void Remove(TEntry entry) {
      TEntryKey key = keyResolver(entry);
      EntryLocation location;
      if (!locations.TryGetValue(key, out location))
        throw new System.Exception();
      locations.Remove(key);
      location.Node.RemoveEntry(key);
    }
    private sealed class EntryLocation {
      private TEntry entry;
      private Node node;
      public EntryLocation(TEntry entry, Node node) {
        this.entry = entry;
        this.node = node;
      }
      public TEntry Entry {
        get { return entry; }
      }
      public Node Node {
        get { return node; }
        set { node = value; }
      }
    }
    private TContainer currentContainer;
    private TEntry currentEntry;
    private TEntryKey currentKey;
    private Node previousNode;
    private Node resultNode;
    private System.Collections.Generic.Dictionary<TEntryKey, EntryLocation> locations
      = new System.Collections.Generic.Dictionary<TEntryKey, EntryLocation>();
    public PrefixTree(
        INodeFactory factory,
        TNodeKey rootKey,
        ContainerResolver containerResolver,
        KeyResolver keyResolver) {
      this.factory = factory;
      this.containerResolver = containerResolver;
      this.keyResolver = keyResolver;
      // With no parent, the root is never pruned, and InsertNode keeps an entry there when
      // TryDescend declines at the root.
      root = new Node(null, 0, rootKey);
    }
  }
}
