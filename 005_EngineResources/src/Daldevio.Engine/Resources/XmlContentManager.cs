using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using EngineResources;

namespace Daldevio.Engine.Resources
{
    /// <summary>
    /// Reads the engine's resources from plain files under the content root: an asset with an .xml file is read by
    /// XmlSerializer (a SpriteMapResource also gets its .png, its alpha bits and its name map; AudioResources their
    /// clips from the folder of the same name, one .wav per clip name), a Song is an .ogg. Everything else (textures
    /// from .png, fonts from .xnb) is loaded by MonoGame's own ContentManager.
    /// </summary>
    public class XmlContentManager : ContentManager
    {
        public XmlContentManager(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public XmlContentManager(IServiceProvider serviceProvider, string rootDirectory) : base(serviceProvider, rootDirectory)
        {
        }

        public override T Load<T>(string assetName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName);
            if(typeof(T) == typeof(Song) && File.Exists(path + ".ogg"))
            {
                return (T)(object)Song.FromUri(assetName, new Uri(path + ".ogg"));
            }
            if(!File.Exists(path + ".xml"))
            {
                return base.Load<T>(assetName);
            }
            T asset;
            using(Stream stream = File.OpenRead(path + ".xml"))
            {
                asset = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            SpriteMapResource map = asset as SpriteMapResource;
            if(map != null)
            {
                ReadSpriteMap(map, assetName);
            }
            AudioResources audio = asset as AudioResources;
            if(audio != null)
            {
                foreach(AudioResource resource in audio.Resources)
                {
                    ReadWave(Path.Combine(path, resource.Name + ".wav"), resource);
                }
            }
            return asset;
        }

        private void ReadSpriteMap(SpriteMapResource map, string assetName)
        {
            map.SpriteMap = base.Load<Texture2D>(assetName);
            Color[] texels = new Color[map.SpriteMap.Width * map.SpriteMap.Height];
            map.SpriteMap.GetData(texels);
            map.AlphaTest = new byte[(texels.Length + 7) / 8];
            for(int i = 0; i < texels.Length; ++i)
            {
                if(texels[i].A != 0)
                {
                    map.AlphaTest[i / 8] |= (byte)(1 << (i % 8));
                }
            }
            map.SpriteNameToItemMap = new Dictionary<string, int>();
            for(int i = 0; i < map.SpriteItems.Length; ++i)
            {
                if(map.SpriteItems[i].Name != null)
                {
                    map.SpriteNameToItemMap[map.SpriteItems[i].Name] = i;
                }
            }
        }

        /// <summary>
        /// Reads a 16-bit PCM .wav file: its channels, its rate and its samples.
        /// </summary>
        private static void ReadWave(string path, AudioResource resource)
        {
            using(BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Position = 12;
                while(true)
                {
                    string chunk = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if(chunk == "fmt ")
                    {
                        reader.ReadInt16();
                        resource.AudioChannels = (AudioChannels)reader.ReadInt16();
                        resource.SampleRate = reader.ReadInt32();
                    }
                    else if(chunk == "data")
                    {
                        resource.Buffer = new short[size / 2];
                        for(int i = 0; i < resource.Buffer.Length; ++i)
                        {
                            resource.Buffer[i] = reader.ReadInt16();
                        }
                        return;
                    }
                    reader.BaseStream.Position = next;
                }
            }
        }
    }
}
