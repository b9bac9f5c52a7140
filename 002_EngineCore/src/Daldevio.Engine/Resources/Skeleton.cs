/*
 * Stores a serialized bone hierarchy with per-bone matrices, locators and visibility flags, and
 * derives one matrix per bone from a world matrix.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;

namespace Daldevio.Engine.Resources
{
    public sealed class Skeleton
    {
        [ContentSerializer]
        public Bone[] Bones;
        public Matrix[] InverseBindPoses;
        public Locator[] Locators;
        public bool[] BoneVisibility;
        [ContentSerializer]
        int rootBone;

        public Skeleton()
        {
        }

        /// <summary>
        /// Entry 0 becomes the world matrix; each later entry is invBindPoses[i] times the entry at
        /// its bone's Id, so that Id must be below i to read this pass's value.
        /// </summary>
        public void ComputeBoneTransforms(Matrix[] invBindPoses, Matrix[] comparisonPose, ref Matrix world)
        {
            comparisonPose[0] = world;
            for (int i = 1; i < Bones.Length; i++)
            {
                Bone bone = Bones[i];
                Matrix.Multiply(ref invBindPoses[i], ref comparisonPose[bone.Id],
                    out comparisonPose[i]);
            }
        }
    }

    sealed class BoneAsset
    {
        public int InstanceIndex;
        public int BoneIndex;
    }
}
