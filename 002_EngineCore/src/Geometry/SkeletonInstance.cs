/*
 * Gives one placed copy of a skeleton resource its own pose, visibility flags and bounding sphere.
 * It starts by sharing the resource's InverseBindPoses and BoneVisibility arrays and copies one
 * only when a setter first changes it. ApplyTransform computes per-bone matrices from the world
 * matrix into invBindPoses, merges the mapped models' bounds into Bounds, then submits the models
 * at those matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework.Content;
using Daldevio.Engine.Visuals3D;

namespace Geometry
{
    public sealed class SkeletonInstance : IMatrixTarget
    {
        [ContentSerializer]
        internal SkeletonResource Asset;
        Matrix[] invBindPoses;
        Matrix[] comparisonPose;
        bool[] boneIsEnabled;
        public BoundingSphere Bounds;

        public SkeletonInstance(SkeletonResource skeleton)
        {
            Asset = skeleton;
            invBindPoses = new Matrix[Asset.GetBoneCount()];
            comparisonPose = Asset.SkeletonData.InverseBindPoses;
            boneIsEnabled = Asset.SkeletonData.BoneVisibility;
        }

        public void RecomputeBounds(ref Matrix world)
        {
            // The pose array passed in is read as input and invBindPoses receives the results,
            // which ApplyToInstances and GetLocatorTransform later read.
            Asset.ComputeBoneTransforms(comparisonPose, invBindPoses, ref world);

            bool first = false;
            // BoneAssets is indexed by bone, so it needs at least one entry per bone; if no bone
            // maps to a model, Bounds keeps its previous value.
            for (int i = 0; i < invBindPoses.Length; i++)
            {
                int m = Asset.BoneAssets[i].InstanceIndex;
                if (m >= 0)
                {
                    InstancedModel model = Asset.InstancedModels[m];
                    Vector3 mc = model.Bounds.Center;
                    Vector3 c;
                    Vector3.Transform(ref mc, ref invBindPoses[i], out c);
                    float r = model.Bounds.Radius;
                    Vector3 scale = new Vector3(r, r, r);
                    Vector3 s;
                    Vector3.TransformNormal(ref scale, ref invBindPoses[i], out s);
                    // The radius is pushed through the bone matrix without translation and the
                    // largest absolute axis is kept, e.g. radius 2 under uniform scale 3 gives 6.
                    float radius = Math.Max(Math.Abs(s.X), Math.Max(Math.Abs(s.Y), Math.Abs(s.Z)));

                    if (!first)
                    {
                        Bounds = new BoundingSphere(c, radius);
                        first = true;
                    }
                    else
                        Bounds = BoundingSphere.CreateMerged(Bounds,
                            new BoundingSphere(c, radius));
                }
            }
        }

        public void ApplyTransform(Renderer renderer, ref Matrix transform)
        {
            RecomputeBounds(ref transform);
            ApplyToInstances(renderer);
        }

        public void ApplyToInstances(Renderer drawable)
        {
            Asset.ApplyToInstances(drawable, boneIsEnabled, invBindPoses);
        }

        public SpatialElement CreateVisual(ref Matrix world)
        {
            SkeletonInstance instance = new SkeletonInstance(Asset);
            return new TransformedCollider(instance, ref world, true);
        }

        public void DrawInstances(GraphicsDevice device)
        {
            throw new Exception();
        }

        internal void SetBoneTransform(int index, ref Matrix comparisonPose)
        {
            // Reference check: the first write copies the shared array so other instances of the
            // resource keep the original pose.
            if (this.comparisonPose == Asset.SkeletonData.InverseBindPoses)
            {
                this.comparisonPose = new Matrix[Asset.SkeletonData.InverseBindPoses.Length];
                for (int i = 0; i < this.comparisonPose.Length; i++)
                    this.comparisonPose[i] = Asset.SkeletonData.InverseBindPoses[i];
            }
            this.comparisonPose[index] = comparisonPose;
        }

        internal void SetBoneVisibility(int index, bool value)
        {
            // A null shared array means every bone is visible, so true needs no copy and false
            // first builds an all-true array; a value already in the shared array also returns
            // without copying.
            if (boneIsEnabled == Asset.SkeletonData.BoneVisibility)
            {
                if (boneIsEnabled == null)
                {
                    if (value == true)
                        return;

                    boneIsEnabled = new bool[Asset.SkeletonData.Bones.Length];
                    for (int i = 0; i < boneIsEnabled.Length; i++)
                        boneIsEnabled[i] = true;
                }
                else
                {
                    if (Asset.SkeletonData.BoneVisibility[index] == value)
                        return;

                    boneIsEnabled = new bool[Asset.SkeletonData.BoneVisibility.Length];
                    for (int i = 0; i < boneIsEnabled.Length; i++)
                        boneIsEnabled[i] = Asset.SkeletonData.BoneVisibility[i];
                }
            }
            boneIsEnabled[index] = value;
        }

        internal void ApplyBoolChannel(BoolChannelResource channel, float time)
        {
            // The time is truncated, then wrapped over the values, e.g. 7.9 with 3 values gives
            // index 1; a negative time gives a negative index.
            int index = (int)time % channel.Values.Length;
            SetBoneVisibility(channel.BoneIndex, channel.Values[index]);
        }

        public void GetLocatorTransform(ref Locator loc, out Matrix locatorPose)
        {
            // Uses the matrix last computed for the locator's bone, so RecomputeBounds must have
            // run for the result to be current.
            Matrix.Multiply(ref loc.Transform, ref invBindPoses[loc.Id],
                out locatorPose);
        }
    }
}
