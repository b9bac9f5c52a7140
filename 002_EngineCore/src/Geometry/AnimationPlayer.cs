/*
 * Samples per-bone keyframe tracks from an ActionResource and writes the resulting matrices into
 * an actor's skeleton. Play resets the frame and hands the cached OnFrame delegate to the actor's
 * AddCompletionCallback, and Stop removes that same delegate. Each OnFrame call advances the frame
 * according to Mode. It then has one BoneChannelState per bone channel rebuild its matrix from the
 * skeleton's inverse bind poses, copies those matrices into the skeleton by bone index, and
 * applies any bool channels at the same frame.
 */
namespace Geometry
{
    using Daldevio.Engine.Resources;
    using Microsoft.Xna.Framework;
    using System;
    using System.Runtime.CompilerServices;

    public sealed class BoneChannelState
    {
        public Matrix Transform;
        /// <summary>
        /// NaN compares unequal to every float, so the first Evaluate call always computes a
        /// matrix.
        /// </summary>
        public float LastFrame = float.NaN;

        public void Evaluate(BoneChannelResource channel, ref Matrix baseTransform, float frame)
        {
            // Recomputes only when the frame changed, so a second call at the same frame keeps the
            // old Transform even if a different base transform is passed.
            if (LastFrame != frame)
            {
                LastFrame = frame;
                if (channel.Rotation != null)
                {
                    // The frame is truncated and wrapped, so frame 12.7 with 10 rotation keys
                    // reads key 2.
                    int index = ((int) frame) % channel.Rotation.Length;
                    this.Transform = baseTransform * Matrix.CreateFromQuaternion(channel.Rotation[index]);
                }
                else
                {
                    this.Transform = baseTransform;
                }
                if (channel.Translation != null)
                {
                    int translationIndex = ((int) frame) % channel.Translation.Length;
                    // The key replaces the translation row outright rather than adding to what
                    // baseTransform supplied.
                    this.Transform.Translation = channel.Translation[translationIndex];
                }
                if (channel.Scale != null)
                {
                    int index = ((int) frame) % channel.Scale.Length;
                    Matrix scaleMatrix;
                    // Copies the current matrix so the ref input is not the same field as the out
                    // target. Scale sits on the left, so under XNA row vectors it acts first, and
                    // the diagonal scale matrix leaves the translation row unchanged.
                    Matrix current = this.Transform;
                    Matrix.CreateScale(ref channel.Scale[index], out scaleMatrix);
                    Matrix.Multiply(ref scaleMatrix, ref current, out this.Transform);
                }
            }
        }
    }

    public sealed class AnimationPlayer
    {
        private ActionResource resource;
        /// <summary>
        /// Holds one state per entry in resource.BoneChannels, at the same index, and stays null
        /// when the resource has no bone channels.
        /// </summary>
        private BoneChannelState[] channelStates;
        private float frame;
        private bool playing;
        public Stage Mode;
        /// <summary>
        /// Built once in the constructor, so Play and Stop add and remove the same delegate
        /// instance.
        /// </summary>
        private Action<Actor> frameCallback;

        public AnimationPlayer(ActionResource resource, Stage mode)
        {
            this.Mode = mode;
            this.resource = resource;
            if (this.resource.BoneChannels != null)
            {
                this.channelStates = new BoneChannelState[this.resource.BoneChannels.Length];
                for (int i = 0; i < this.resource.BoneChannels.Length; i++)
                {
                    this.channelStates[i] = new BoneChannelState();
                }
            }
            this.frameCallback = new Action<Actor>(this.OnFrame);
        }

        [SpecialName]
        public bool IsPlaying()
        {
            return this.playing;
        }

        [SpecialName]
        public float Progress()
        {
            // Gives the fraction of FrameCount reached, e.g. frame 15 of 30 gives 0.5. In Update
            // mode the frame keeps counting, so this can exceed 1.
            return (this.frame / ((float) this.resource.FrameCount));
        }

        [SpecialName]
        public void Progress(float value)
        {
            // Clamps to 0..1 before scaling, so 0.25 with 40 frames sets frame 10.
            if (value < 0f)
            {
                value = 0f;
            }
            if (value > 1f)
            {
                value = 1f;
            }
            this.frame = value * this.resource.FrameCount;
        }

        private void EvaluateChannels(Matrix[] baseTransforms, float frame)
        {
            if (this.channelStates != null)
            {
                for (int i = 0; i < this.resource.BoneChannels.Length; i++)
                {
                    BoneChannelResource channel = this.resource.BoneChannels[i];
                    this.channelStates[i].Evaluate(channel, ref baseTransforms[channel.BoneIndex], frame);
                }
            }
        }

        public void Play(Actor actor)
        {
            this.frame = 0f;
            actor.AddCompletionCallback(this.frameCallback);
            this.playing = true;
        }

        public void OnFrame(Actor actor)
        {
            // If the actor's shape is not a TransformedCollider, nothing happens and the frame
            // does not advance.
            TransformedCollider behavior = actor.Shape as TransformedCollider;
            if (behavior != null)
            {
                // Update counts up without limit and loops through the modulo in Evaluate. Begin
                // stops once the frame passes FrameCount: with FrameCount 3, frame 3 becomes 4 and
                // Stop is called, yet this tick still evaluates frame 4. End leaves the frame
                // unchanged.
                switch (this.Mode)
                {
                    case Stage.Update:
                        this.frame++;
                        break;

                    case Stage.Begin:
                        this.frame++;
                        if (this.frame <= this.resource.FrameCount)
                        {
                            break;
                        }
                        this.Stop(actor);
                        break;

                    case Stage.End:
                        break;
                }
                this.EvaluateChannels(behavior.Skeleton.Asset.SkeletonData.InverseBindPoses, this.frame);
                SkeletonInstance skeleton = behavior.Skeleton;
                BoneChannelResource[] boneChannels = this.resource.BoneChannels;
                if (boneChannels != null)
                {
                    for (int i = 0; i < boneChannels.Length; i++)
                    {
                        // channelStates[i] pairs with boneChannels[i], so both arrays are walked
                        // by the same index.
                        skeleton.SetBoneTransform(boneChannels[i].BoneIndex, ref this.channelStates[i].Transform);
                    }
                }
                BoolChannelResource[] boolChannels = this.resource.BoolChannels;
                if (boolChannels != null)
                {
                    for (int j = 0; j < boolChannels.Length; j++)
                    {
                        skeleton.ApplyBoolChannel(boolChannels[j], this.frame);
                    }
                }
            }
        }

        public void Stop(Actor actor)
        {
            actor.RemoveCompletionCallback(this.frameCallback);
            this.playing = false;
        }
    }
}
