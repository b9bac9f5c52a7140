/*
 * Concrete menu that stores one matrix per layer, each starting at identity and set from outside
 * through SetTransform. SetTransform marks that layer dirty. The next DrawLayer passes the flag to
 * the layer's items as isVisibleChanged and then clears it, so a change is reported for one draw
 * only.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Input
{
    public sealed class TransformMenu : MenuBase
    {
        private bool[] m_dirty;
        private Matrix[] m_matrixes;
        private SpriteMapRenderer m_geometryBatch;
        public TransformMenu(RenderTarget target, int count, SpriteMapRenderer geometryBatch)
            : base(target, count)
        {
            m_geometryBatch = geometryBatch;
            m_matrixes = new Matrix[count];
            m_dirty = new bool[count];
            for (int i = 0; i < count; i++)
            {
                ref var tmp = ref m_matrixes[i];
                tmp = Matrix.Identity;
            }
        }
        public override SpriteMapRenderer CurrentTransform
        {
            get
            {
                return m_geometryBatch;
            }
        }
        /// <summary>
        /// Copies the stored matrix out, so callers such as DrawRegion adjust the copy and the
        /// stored one stays unchanged.
        /// </summary>
        public override void GetMatrix(int translate, out Matrix matrix)
        {
            matrix = m_matrixes[translate];
        }
        public void SetTransform(int translate, ref Matrix matrix)
        {
            ref var itm = ref m_matrixes[translate];
            itm = matrix;
            m_dirty[translate] = true;
        }

        /// <summary>
        /// Returns null, so RegisterFocusable skips bounds matching and every focusable gets
        /// Priority -1.
        /// </summary>
        public override SpriteBounds[] ExportVertices()
        {
            return null;
        }

        public override void DrawLayer(PlayerIndex playerIndex, int translate, GraphicsDevice gd, GameTime gameTime)
        {
            DrawLayerItems(translate, gd, gameTime, m_dirty[translate]);
            m_dirty[translate] = false;
        }

        public override void Update(GameTime gametime)
        {
            UpdateLayers(gametime);
        }
    }
}
