/*
 * Lists the four modes a lander game can run in: three difficulty levels and a practice mode.
 */
using Daldevio.Engine.Resources;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daldevio.LanderApp
{
    public enum GameModes
    {
        Easy,

        Hard,

        Expert,

        Practice
    }
}
