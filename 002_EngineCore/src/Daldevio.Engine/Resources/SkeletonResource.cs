/*
 * Pairs a skeleton with instanced models through a table of bone-to-model entries, forwards pose
 * computation to the skeleton, submits each mapped model to a renderer at its bone's matrix, and
 * builds SkeletonInstance colliders.
 */
using System;
using Geometry;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Daldevio.Engine.Visuals3D;

namespace Daldevio.Engine.Resources
{
    public sealed class SkeletonResource : IColliderFactory
    {
        [ContentSerializer]
        public Skeleton SkeletonData;

        [ContentSerializer]
        internal BoneAsset[] BoneAssets;
        [ContentSerializer]
        internal InstancedModel[] InstancedModels;

        public SkeletonResource()
        {
        }

        public int GetBoneCount()
        {
            return SkeletonData.Bones.Length;
        }

        public void ComputeBoneTransforms(Matrix[] invBindPoses, Matrix[] comparisonPose, ref Matrix world)
        {
            SkeletonData.ComputeBoneTransforms(invBindPoses, comparisonPose, ref world);
        }

        /// <summary>
        /// Entries in BoneAssets drive both loops: BoneIndex picks the matrix and a negative
        /// InstanceIndex means no model. With a null flag array every mapped entry is submitted;
        /// otherwise the flag at the entry's position, not at its BoneIndex, decides, so the array
        /// needs at least BoneAssets.Length items.
        /// </summary>
        public void ApplyToInstances(Renderer drawable, bool[] boneIsEnabled,
            Matrix[] comparisonPose)
        {
            if (boneIsEnabled != null)
                for (int i = 0; i < BoneAssets.Length; i++)
                {
                    if (boneIsEnabled[i])
                    {
                        int modelIndex = BoneAssets[i].InstanceIndex;
                        if (modelIndex >= 0)
                            InstancedModels[modelIndex].Submit(drawable,
                                ref comparisonPose[BoneAssets[i].BoneIndex]);
                    }
                }
            else
                for (int i = 0; i < BoneAssets.Length; i++)
                {
                    int modelIndex = BoneAssets[i].InstanceIndex;
                    if (modelIndex >= 0)
                        InstancedModels[modelIndex].Submit(drawable,
                            ref comparisonPose[BoneAssets[i].BoneIndex]);
                }
        }

        public void Draw(GraphicsDevice device)
        {
            for (int i = 0; i < InstancedModels.Length; i++)
                InstancedModels[i].Draw(device);
        }

        /// <summary>
        /// Each call builds a new SkeletonInstance, giving every collider its own pose and
        /// visibility state.
        /// </summary>
        public SpatialElement CreateCollider(ref Matrix world)
        {
            SkeletonInstance drawable = new SkeletonInstance(this);
            return new TransformedCollider(drawable, ref world, true);
        }

        /// <summary>
        /// Matches names with a culture-sensitive comparison; the first match wins and an unknown
        /// name throws ArgumentException.
        /// </summary>
        public void TryGetLocator(string name, out Locator loc)
        {
            for (int i = 0; i < SkeletonData.Locators.Length; i++)
            {
                if (SkeletonData.Locators[i].Name.CompareTo(name) == 0)
                {
                    loc = SkeletonData.Locators[i];
                    return;
                }
            }

            throw new ArgumentException("Locator '" + name + "' not found");
        }
    }
}
