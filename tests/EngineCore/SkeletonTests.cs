using System;
using Daldevio.Engine.Resources;
using Daldevio.Engine.Visuals3D;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E19: skeleton, animation, instancing (the parts that need no GraphicsDevice).
    [Collection("ActorScene")]
    public class SkeletonTests
    {
        // A root and an arm two units above it (a bone's Id names the bone it hangs from); a model of radius 1 on the arm.
        static SkeletonResource Body() => new SkeletonResource
        {
            SkeletonData = new Skeleton
            {
                Bones = new[] { new Bone { Id = 0, Name = "root" }, new Bone { Id = 0, Name = "arm" } },
                InverseBindPoses = new[] { Matrix.Identity, Matrix.CreateTranslation(0, 2, 0) },
                Locators = new[] { new Locator { Id = 1, Name = "hand", Transform = Matrix.CreateTranslation(1, 0, 0) } },
            },
            BoneAssets = new[] { new BoneAsset { InstanceIndex = -1, BoneIndex = 0 }, new BoneAsset { InstanceIndex = 0, BoneIndex = 1 } },
            InstancedModels = new[] { new InstancedModel { Bounds = new BoundingSphere(Vector3.Zero, 1) } },
        };

        [Fact]
        public void AnimationMovesTheBoneItsChannelDrivesThenStops()
        {
            SkeletonResource body = Body();
            Matrix world = Matrix.CreateTranslation(10, 0, 0);
            var collider = (TransformedCollider)body.CreateCollider(ref world);
            var actor = new Actor(collider) { WorldTransform = world };
            var wave = new ActionResource
            {
                FrameEnd = 2,
                BoneChannels = new[] { new BoneChannelResource { BoneIndex = 1, Translation = new[] { new Vector3(0, 2, 0), new Vector3(3, 2, 0), new Vector3(6, 2, 0) } } },
            };
            Assert.Equal(new Vector3(10, 2, 0), collider.GetBounds().Center);
            var player = new AnimationPlayer(wave, Stage.Begin);
            player.Play(actor);
            Actor.InvokeCompletionCallbacks();
            Assert.Equal(new Vector3(13, 2, 0), collider.GetBounds().Center);
            body.TryGetLocator("hand", out Locator hand);
            collider.Skeleton.GetLocatorTransform(ref hand, out Matrix handPose);
            Assert.Equal(new Vector3(14, 2, 0), handPose.Translation);
            Actor.InvokeCompletionCallbacks();
            Assert.Equal(new Vector3(16, 2, 0), collider.GetBounds().Center);
            Actor.InvokeCompletionCallbacks();
            Assert.False(player.IsPlaying());
            Actor.InvokeCompletionCallbacks();
            Assert.Equal(new Vector3(10, 2, 0), collider.GetBounds().Center);
        }

        [Fact]
        public void BoundsGrowWithTheScaleOfTheBones()
        {
            Matrix world = Matrix.CreateScale(2) * Matrix.CreateTranslation(10, 0, 0);
            var collider = (TransformedCollider)Body().CreateCollider(ref world);
            Assert.Equal(new Vector3(10, 4, 0), collider.GetBounds().Center);
            Assert.Equal(2f, collider.GetBounds().Radius);
        }

        [Fact]
        public void UnknownLocatorIsRefused()
        {
            Assert.Throws<ArgumentException>(() => Body().TryGetLocator("foot", out Locator foot));
        }
    }
}
