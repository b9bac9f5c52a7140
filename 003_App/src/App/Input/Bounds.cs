using Microsoft.Xna.Framework;


namespace App.Input
{
    public struct Bounds
    {
        public Vector3 Min;
        public Vector3 Max;
        public float Radius;
    }
}
