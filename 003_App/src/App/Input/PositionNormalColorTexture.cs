/*
 * Describes a 32-byte vertex made of a position, a normal, a packed color and one float that the
 * shader sees as texture coordinate 0, with one shared declaration returned for every instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Input
{
    public struct PositionNormalColorTexture : IVertexType
    {
        /// <summary>
        /// 12 bytes position + 12 normal + 4 color + 4 float = 32.
        /// </summary>
        public const int VertexStride = 32;

        public Vector3 Position;

        public Vector3 Normal;

        public Color Color;

        public float Weight;

        /// <summary>
        /// Offsets follow the field order, so Weight at byte 28 reaches the shader under
        /// TextureCoordinate usage; reordering the fields requires updating these offsets.
        /// </summary>
        public static readonly VertexElement[] Elements = new VertexElement[]
        {
            new VertexElement
            {
                Offset = 0,
                VertexElementFormat = VertexElementFormat.Vector3,
                VertexElementUsage = VertexElementUsage.Position,
                UsageIndex = 0
            },
            new VertexElement
            {
                Offset = 12,
                VertexElementFormat = VertexElementFormat.Vector3,
                VertexElementUsage = VertexElementUsage.Normal,
                UsageIndex = 0
            },
            new VertexElement
            {
                Offset = 24,
                VertexElementFormat = VertexElementFormat.Color,
                VertexElementUsage = VertexElementUsage.Color,
                UsageIndex = 0
            },
            new VertexElement
            {
                Offset = 28,
                VertexElementFormat = VertexElementFormat.Single,
                VertexElementUsage = VertexElementUsage.TextureCoordinate,
                UsageIndex = 0
            }
        };

        /// <summary>
        /// Built once from Elements and shared by all vertices of this type.
        /// </summary>
        private static VertexDeclaration VertexDec = new VertexDeclaration(Elements);

        public VertexDeclaration VertexDeclaration
        {
            get { return VertexDec; }
        }
    }
}
