using Microsoft.Xna.Framework;


namespace App.Input
{
    public struct EmitterState
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public float Volume;
    }
}
