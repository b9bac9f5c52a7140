/*
 * Holds keyframed animation data as named actions, each with a frame and time range, per-bone
 * rotation, translation and scale arrays, and per-bone boolean channels. The indexer on the action
 * set finds an action by name through a linear scan.
 */
using System;
using System.Reflection;

namespace Daldevio.Engine.Resources
{
    [Obfuscation(Exclude = true)]
    public class ActionsResource
    {
        public ActionResource[] Actions;

        public ActionResource this[string actionKey]
        {
            get
            {
                for(int i = 0; i < Actions.Length; ++i)
                {
                    ActionResource action = Actions[i];
                    // String CompareTo is culture-sensitive, and the first match in array order
                    // wins, so a duplicated name hides later entries.
                    if(action.Name.CompareTo(actionKey) == 0)
                    {
                        return action;
                    }
                }
                // An unknown key yields null rather than an exception, but a null Actions array
                // throws before reaching here.
                return null;
            }
        }
    }

    [Obfuscation(Exclude = true)]
    public class ActionResource
    {
        public string Name;
        public int FrameStart;
        public int FrameEnd;

        public float TimeStart;
        public float TimeEnd;

        public BoneChannelResource[] BoneChannels;
        public BoolChannelResource[] BoolChannels;
        public int FrameCount
        {
            get
            {
                // Plain difference: FrameStart 10 and FrameEnd 25 give 15, and equal bounds give
                // 0.
                return FrameEnd - FrameStart;
            }
        }
    }

    [Obfuscation(Exclude = true)]
    public class BoolChannelResource
    {
        public enum TargetType
        {
            Texture = 0,
        }
        public int BoneIndex;
        public TargetType Target;
        public bool[] Values;
    }

    [Obfuscation(Exclude = true)]
    public class BoneChannelResource
    {
        public Microsoft.Xna.Framework.Quaternion[] Rotation;
        public Microsoft.Xna.Framework.Vector3[] Translation;
        public Microsoft.Xna.Framework.Vector3[] Scale;

        public int BoneIndex;
    }
}
