using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daldevio.Engine.Resources
{
    /// <summary>
    /// A sprite atlas: one texture, the sprites cut from it, the bitmap fonts drawn with its sprites,
    /// and the collision shapes and locators drawn up over its sprites.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SpriteMapResource
    {
        [XmlIgnore]
        public Texture2D SpriteMap;
        [XmlIgnore]
        public Texture2D NormalMap;

        public SpriteItemResource[] SpriteItems;

        /// <summary>
        /// Sprite name to its index in SpriteItems.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, int> SpriteNameToItemMap;

        public int[][] SpriteGroups;

        /// <summary>
        /// One bit per texel of SpriteMap, row by row: set where the texel is not transparent.
        /// </summary>
        public byte[] AlphaTest;

        public SpriteFontResource[] FontItems;
        public SpriteRigidBodyResource[] RigidBodies;
        public SpriteLocatorResource[] Locators;

        public SpriteRigidBodyResource GetRigidBody(string name)
        {
            for(int i = 0; i < RigidBodies.Length; ++i)
            {
                if(RigidBodies[i].Name.CompareTo(name) == 0)
                {
                    return RigidBodies[i];
                }
            }
            return null;
        }

        public SpriteLocatorResource GetLocator(string name)
        {
            for(int i = 0; i < Locators.Length; ++i)
            {
                if(Locators[i].Name.CompareTo(name) == 0)
                {
                    return Locators[i];
                }
            }
            return null;
        }

        public int GetFontIndex(string name)
        {
            for(int i = 0; i < FontItems.Length; ++i)
            {
                if(FontItems[i].Name.CompareTo(name) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// A sprite: one source rectangle in the atlas per frame, and where each frame is drawn from the sprite's position.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SpriteItemResource
    {
        public string Name;
        public Rectangle[] Rectangles;
        public Point[] Offsets;

        /// <summary>
        /// Width in pixels of the picture the sprite was cut from.
        /// </summary>
        public int SourceWidth;
        public float LayerBias;

        public int FrameCount
        {
            get
            {
                return Rectangles.Length;
            }
        }
    }

    /// <summary>
    /// A bitmap font: character c is drawn with sprite FirstSpriteIndex + c - FirstCharacter.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SpriteFontResource
    {
        public string Name;
        public byte FirstCharacter;
        public byte LastCharacter;
        public int FirstSpriteIndex;
        public int Spacing;
        public int CharacterHeight;
        public int[] CharacterWidths;
    }

    /// <summary>
    /// Named points on a sprite, in the sprite's pixels.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SpriteLocatorResource
    {
        public string Name;
        public Vector2[] Location;
    }
}
