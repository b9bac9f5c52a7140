/*
 * Declares a disposable scene-node contract, with a node link, child add and remove calls that
 * take an update context, and clearing, plus the four phases of a game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Lander
{
    public interface ISceneNode : IGameObject, System.IDisposable
    {
        NodeLink<ISceneNode> GetNodeLink();

        void AddChild(UpdateContext context);

        void RemoveChild(UpdateContext context);

        void Clear();
    }

    public enum GamePhase
    {
        Start,

        Running,

        Paused,

        Finished
    }
}
