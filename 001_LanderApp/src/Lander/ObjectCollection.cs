using System;
using System.Collections.Generic;

namespace Lander
{
    /// <summary>
    /// Marks the objects of a game: the ship, the pads and the play screen.
    /// </summary>
    public interface IGameObject
    {
    }

    /// <summary>
    /// Marks a type whose objects are written into and read back from a saved game.
    /// </summary>
    public interface GameObjectType
    {
    }

    /// <summary>
    /// Marks a part of the game that a screen keeps and steps itself.
    /// </summary>
    public interface IGameComponent2
    {
    }

    /// <summary>
    /// Takes a play screen to save when the game is left.
    /// </summary>
    internal interface IVisibilityListener
    {
        void Save(LanderScreen screen, bool final);
    }

    /// <summary>
    /// A node's place in an object collection; Index is -1 while the node is in none.
    /// </summary>
    public sealed class NodeLink<T> where T : class
    {
        public int Index = -1;

        public static NodeLink<T> Create()
        {
            return new NodeLink<T>();
        }
    }

    /// <summary>
    /// The scene objects of a world (the landing pads): each is drawn with the update context and taken out by Reset.
    /// </summary>
    public sealed class ObjectCollection
    {
        private readonly List<ISceneNode> nodes = new List<ISceneNode>();

        public void Add(ISceneNode node)
        {
            NodeLink<ISceneNode> link = node.GetNodeLink();
            if (link.Index >= 0)
                return;
            link.Index = nodes.Count;
            nodes.Add(node);
        }

        public IEnumerable<ISceneNode> GetObjects()
        {
            return nodes;
        }

        /// <summary>
        /// Lets every object drop what it keeps running (its sounds).
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].Clear();
        }

        /// <summary>
        /// Disposes every object and empties the collection.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].GetNodeLink().Index = -1;
                nodes[i].Dispose();
            }
            nodes.Clear();
        }

        public void AddChild(UpdateContext context)
        {
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].AddChild(context);
        }

        public void RemoveChild(UpdateContext context)
        {
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].RemoveChild(context);
        }
    }

    /// <summary>
    /// The listener a ship reports to when no HUD has taken it: it keeps the score and ignores the ship's events.
    /// </summary>
    public static class DetachedShipListener
    {
        public static IShipListener Instance = new ScoreKeeper();

        private sealed class ScoreKeeper : IShipListener
        {
            private int score;

            public void OnAirDepleted(ShipController controller) { }
            public void OnLevelStarted(LevelInfo levelInfo) { }
            public void OnCrashed(ShipController controller) { }
            public void Reset() { }
            public void OnShipDisposed(ShipController controller) { }
            public void UpdateScore(int score) { this.score = score; }
            public int GetScore() { return score; }
        }
    }

    /// <summary>
    /// The figures of a level the HUD shows.
    /// </summary>
    public sealed class LevelInfo
    {
        public int Level;
        public float MainBurnRate;
        public float SideBurnRate;
        public float Gravity;
    }
}
