using Microsoft.Xna.Framework;

namespace App.Input
{
    /// <summary>
    /// What a <see cref="FixedStepMover"/> moves: it is given a position and the velocity it moves at.
    /// </summary>
    public interface IMoveTarget
    {
        void SetPosition(ref Vector3 position, ref Vector3 velocity);
    }
}
