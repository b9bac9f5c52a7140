using System.Reflection;
using Microsoft.Xna.Framework.Audio;

namespace EngineResources
{
    [Obfuscation(Exclude = true)]
    public class AudioResources
    {
        public AudioResource[] Resources;
    }

    /// <summary>
    /// A sound clip as 16-bit samples, interleaved when stereo.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AudioResource
    {
        public string Name;
        public short[] Buffer;
        public int SampleRate;
        public AudioChannels AudioChannels;
        public bool Loop;

        /// <summary>
        /// Samples of silence between two loops.
        /// </summary>
        public int LoopDelay;
    }
}
