/*
 * Abstract base for a layered UI panel that keeps elements and text overlays in per-layer lists
 * and updates and draws them one layer at a time. Drawing goes to the renderer a subclass
 * supplies, using a per-layer matrix from GetMatrix. Focusable children are registered both in
 * Children and in their layer. Input points are tested against Bounds, made local to the panel and
 * offered to children in registration order. Navigation helpers widen a rectangle along the main
 * direction of a vector and return a distance scorer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Daldevio.Engine.Core.IO;
using Geometry;

namespace App.Input
{
    /// <summary>
    /// UI基类
    /// </summary>
    public abstract class MenuBase : ISpriteBatch
    {
        /// <summary>
        /// One list per layer, indexed by the same layer number (translate or Slot) used everywhere
        /// else. The count is fixed at construction, so adding to a Slot at or beyond LayerCount
        /// throws.
        /// </summary>
        public List<Element>[] ItemsByLayer;
        /// <summary>
        /// Text overlays for each layer, filled by AddOverlay and drawn after that layer's elements
        /// in DrawLayerItems.
        /// </summary>
        private List<RevealingText>[] m_textItems;
        /// <summary>
        /// UI区域
        /// </summary>
        private Rectangle m_rectangle;
        /// <summary>
        /// Destination for every flush, used only by the Flush overloads and the two Draw*Sprite
        /// methods.
        /// </summary>
        private RenderTarget m_renderTarget;
        public int ZOrder;
        public bool Visible;
        /// <summary>
        /// These fields are static, so the search margins used by GetNavigationCandidates are
        /// shared by every menu, and changing one changes them for all.
        /// </summary>
        protected static int VerticalSearchRange = 640;
        protected static int HorizontalSearchRange = 1600;

        /// <summary>
        /// Renderer that all drawing helpers delegate to; it is read again on each call rather than
        /// cached.
        /// </summary>
        public abstract SpriteMapRenderer CurrentTransform { get; }

        /// <summary>
        /// Bounds used by RegisterFocusable to give a new focusable a Priority; returning null
        /// leaves every node at -1.
        /// </summary>
        public abstract SpriteBounds[] ExportVertices();

        public abstract void DrawLayer(PlayerIndex playerIndex, int translate, GraphicsDevice gd, GameTime gameTime);

        public abstract void Update(GameTime gametime);

        /// <summary>
        /// Supplies a layer's transform; the drawing helpers then move it along its Forward axis by
        /// z before use.
        /// </summary>
        public abstract void GetMatrix(int translate, out Matrix matrix);

        /// <summary>
        /// Defaults to two layers.
        /// </summary>
        public MenuBase(RenderTarget target)
            :this(target,2)
        {
        }
        /// <summary>
        /// 输出此UI的详细信息
        /// </summary>
        public override String ToString()
        {
            // Description is assigned by its field initializer, which runs before either
            // constructor body, so every instance has one.
            return Description.ToString();
        }
        /// <summary>
        /// Creates an empty element list and text list for each of count layers. With a count of
        /// zero, any add or draw by layer throws.
        /// </summary>
        public MenuBase(RenderTarget target, int count)
        {
            m_renderTarget = target;
            ItemsByLayer = new List<Element>[count];
            m_textItems = new List<RevealingText>[count];
            for (int i = 0; i < count; i++)
            {
                ItemsByLayer[i] = new List<Element>();
                m_textItems[i] = new List<RevealingText>();
            }
        }
        protected UniqueId2<MenuBase> Description = UniqueId2<MenuBase>.Next();
        /// <summary>
        /// Focusable elements in registration order. RegisterFocusable returns an index into this
        /// list, and input tests walk it from first to last.
        /// </summary>
        public List<InputElement> Children = new List<InputElement>();

        /// <summary>
        /// Setting Origin moves the panel without changing its size.
        /// </summary>
        public Point Origin
        {
            get
            {
                return new Point(m_rectangle.X, m_rectangle.Y);
            }
            set
            {
                m_rectangle.X = value.X;
                m_rectangle.Y = value.Y;
            }
        }

        public Rectangle Bounds
        {
            get
            {
                return m_rectangle;
            }
            set
            {
                m_rectangle = value;
            }
        }

        public int LayerCount
        {
            get
            {
                return ItemsByLayer.Length;
            }
        }

        /// <summary>
        /// Count is read on each pass, so elements appended during an Update are also updated in
        /// the same call.
        /// </summary>
        protected void UpdateLayers(GameTime gametime)
        {
            for (int i = 0; i < LayerCount; i++)
            {
                List<Element> items = ItemsByLayer[i];
                int j = 0;
                while (j < items.Count)
                {
                    items[j].Update();
                    j++;
                }
            }
        }

        /// <summary>
        /// Draws one layer: elements first, then its text overlays. isVisibleChanged is passed
        /// through to each rendered element.
        /// </summary>
        protected void DrawLayerItems(int translate, GraphicsDevice gd, GameTime gameTime, bool isVisibleChanged)
        {
            var elements = ItemsByLayer[translate];
            for (int i = 0; i < elements.Count; i++)
            {
                var sbi = elements[i];
                // When VisibilityTest is set, it overwrites IsVisible on every draw, so for such
                // elements a value set by hand does not last.
                if (sbi.VisibilityTest != null)
                {
                    sbi.IsVisible = sbi.VisibilityTest();
                }
                if (sbi.IsVisible == false)
                {
                    continue;
                }
                sbi.Render(this, gd, gameTime, isVisibleChanged);
            }
            var textItems = m_textItems[translate];
            for (int i = 0; i < textItems.Count; i++)
            {
                var item = textItems[i];
                if (item.Visible == false)
                {
                    continue;
                }
                item.DrawText(0f);
            }
        }
        /// <summary>
        /// 把数据托管给SpriteMapRenderer
        /// </summary>
        public void DrawRegion(int translate, int start, int len, int x, int y, float z, int lenout, VertexPositionColorTexture[] vertexBuff)
        {
            var gb = CurrentTransform;
            Matrix matrix;
            GetMatrix(translate, out matrix);
            // XNA's Matrix.Forward is the negated third row, so with an identity matrix and z = 2
            // the translation becomes (0, 0, -2). This only hands vertices to the renderer;
            // nothing reaches m_renderTarget until Flush.
            matrix.Translation = matrix.Translation + matrix.Forward * z;
            gb.DrawMapped(start, len, x, y, ref matrix, lenout, vertexBuff);
        }
        /// <summary>
        /// 把数据托管给SpriteMapRenderer
        /// </summary>
        public void DrawQuads(int translate, int start, int len, int x, int y, float z, Color backgroundColor, int lenout, VertexPositionColorTexture[] vertexBuff)
        {
            var gb = CurrentTransform;
            Matrix matrix;
            GetMatrix(translate, out matrix);
            // Same depth shift as DrawRegion, but goes through DrawTransformed with a background
            // color.
            matrix.Translation = matrix.Translation + matrix.Forward * z;
            gb.DrawTransformed(start, len, x, y, ref matrix, backgroundColor, lenout, vertexBuff);
        }
        /// <summary>
        /// 把数据托管给SpriteMapRenderer
        /// </summary>
        public void DrawRegion(int translate, int start, int len, Rectangle cut, float z, Color color, int lenout, VertexPositionColorTexture[] vertexBuff)
        {
            var gb = CurrentTransform;
            Matrix matrix;
            GetMatrix(translate, out matrix);
            matrix.Translation = matrix.Translation + matrix.Forward * z;
            gb.DrawTransformed(start, len, cut, ref matrix, color, lenout, vertexBuff);
        }
        /// <summary>
        /// Sends the vertices to m_renderTarget; this overload passes a sub-range given by len and
        /// startindex.
        /// </summary>
        public void Flush(VertexPositionColorTexture[] vertexBuff, int len, int startindex)
        {
            CurrentTransform.DrawNormalMapped(m_renderTarget, vertexBuff, len, startindex);
        }
        public void Flush(VertexPositionColorTexture[] vertexBuff)
        {
            CurrentTransform.DrawNormalMapped(m_renderTarget, vertexBuff);
        }
        /// <summary>
        /// 把数据托管给SpriteMapRenderer
        /// </summary>
        public void DrawTransformedSprite(int start, int len, ref Matrix matrix, float z, int lenout, VertexPositionColorTexture[] vertexBuff)
        {
            var gb = CurrentTransform;
            // matrix is taken by ref, so the z shift is written back into the caller's matrix, and
            // calling twice with the same variable shifts it twice. Unlike DrawRegion, this
            // flushes at once.
            matrix.Translation = matrix.Translation + matrix.Forward * z;
            gb.DrawMapped(start, len, 0, 0, ref matrix, lenout, vertexBuff);
            gb.DrawNormalMapped(m_renderTarget, vertexBuff);
        }
        public void DrawTransformedColoredSprite(int start, int len, ref Matrix matrix, float z, int lenout, VertexPositionColorTexture[] vertexBuff)
        {
            var gb = CurrentTransform;
            matrix.Translation = matrix.Translation + matrix.Forward * z;
            // Same as DrawTransformedSprite, but goes through DrawTransformed with white as the
            // color.
            gb.DrawTransformed(start, len, 0, 0, ref matrix, Color.White, lenout, vertexBuff);
            gb.DrawNormalMapped(m_renderTarget, vertexBuff);
        }
        public int RegisterFocusable(InputElement node)
        {
            // The node goes into Children for input and into its Slot layer for update and draw.
            // The cast throws InvalidCastException if the node is not an Element.
            var translate = node.Slot;
            // batchId is the node's index in Children, taken before the add.
            var batchId = Children.Count;
            Children.Add(node);
            var list = ItemsByLayer[translate];
            list.Add((Element)node);
            var rls = ExportVertices();
            if (rls != null)
            {
                Point p = default(Point);
                // p starts at (0, 0) and HitTest may fill it in. If HitTest returns true, the
                // index of the first exported bounds on the same layer that contains p becomes the
                // node's Priority.
                if (node.HitTest(ref p))
                {
                    for (int i = 0; i < rls.Length; i++)
                    {
                        var value = rls[i];
                        if (translate != value.Spacing)
                        {
                            continue;
                        }
                        Rectangle tempRect = value.Bounds;
                        if (tempRect.Contains(p))
                        {
                            node.Priority = i;
                            return batchId;
                        }
                    }
                }

            }
            // Reached when no bounds are exported, HitTest fails, or no bounds on this layer
            // contain p.
            node.Priority = -1;
            return batchId;
        }
        /// <summary>
        /// Adds an element for update and draw only; it is not in Children, so input never reaches
        /// it.
        /// </summary>
        public void AddItem(Element node)
        {
            var list = ItemsByLayer[node.Slot];
            list.Add(node);
        }
        public virtual bool TryGetFocusable(PlayerIndex playerIndex, float x, float y, ref InputElement focused)
        {
            // Edges count as inside: an x equal to Right or a y equal to Bottom passes, unlike
            // Rectangle.Contains.
            if (m_rectangle.Left > x)
            {
                return false;
            }
            if (m_rectangle.Top > y)
            {
                return false;
            }
            if (m_rectangle.Right < x)
            {
                return false;
            }
            if (m_rectangle.Bottom < y)
            {
                return false;
            }

            // Converts to panel-local coordinates: with Bounds at (100, 50), the point (150, 60)
            // becomes (50, 10).
            y = y - m_rectangle.Top;
            x = x - m_rectangle.Left;
            for (int i = 0; i < Children.Count; i++)
            {
                var sbi = Children[i];

                // The first child, in registration order, that accepts the thumbstick input wins.
                if (sbi.HandleThumbstick(playerIndex, x, y))
                {
                    focused = sbi;
                    return true;
                }
            }
            // A point inside the bounds that no child claims still returns true and leaves focused
            // unchanged. So true means the point hit this menu, not that focus was found.
            return true;
        }
        /// <summary>
        /// Uses the same bounds test and local conversion as TryGetFocusable, but offers a button
        /// press to each child, and it is not virtual.
        /// </summary>
        public bool TryMoveFocus(PlayerIndex a_playerIndex, float x, float y, Buttons button, ref InputElement targetSpriteBatchItem)
        {
            if (m_rectangle.Left > x)
            {
                return false;
            }
            if (m_rectangle.Top > y)
            {
                return false;
            }
            if (m_rectangle.Right < x)
            {
                return false;
            }
            if (m_rectangle.Bottom < y)
            {
                return false;
            }

            y = y - m_rectangle.Top;
            x = x - m_rectangle.Left;
            for (int i = 0; i < Children.Count; i++)
            {
                var sbi = Children[i];
                if (sbi.HandleButtonPress(a_playerIndex, x, y, button))
                {
                    targetSpriteBatchItem = sbi;
                    return true;
                }
            }
            return true;
        }


        public RevealingText AddOverlay(int translate, int priority, Color color, byte byteSize, int alignx, int aligny)
        {
            // The overlay is created with this menu, its layer and its priority. It is drawn with
            // that layer's elements and skipped while its Visible is false.
            RevealingText tb = new RevealingText(this, translate, priority, color, byteSize, alignx, aligny);
            m_textItems[translate].Add(tb);
            return tb;
        }

        protected bool IsSelected;

        protected bool IsHighlighted;

        public bool IsVisible
        {
            get
            {
                // True while either flag is set; IsActive sets both together.
                return IsSelected || IsHighlighted;
            }
        }

        public bool IsActive
        {
            set
            {
                IsSelected = IsHighlighted = value;
                // Only activation raises SelectionChanged; setting false clears both flags without
                // an event.
                if (value == true)
                {
                    SelectionChanged?.Invoke(this);
                }
            }
        }
        public event Action<MenuBase> SelectionChanged;

        /// <summary>
        /// Empty hooks for subclasses; the base does nothing here, nor in ReadXml or Reset.
        /// </summary>
        internal virtual void LoadContent(IResourceProvider ptr)
        {

        }

        internal virtual void ReadXml(XMLDeserializer e)
        {

        }
        public virtual void Reset()
        {

        }
        internal List<MenuBase> GetNavigationCandidates(PlayerIndex playerIndex, ref Vector2 lv, int hashID, out Func<Rectangle, Rectangle, float> ret, ref Rectangle orgrect)
        {
            // The returned list always holds only this menu. The results that vary are the widened
            // orgrect and the scorer in ret.
            List<MenuBase> boundFirst = new List<MenuBase>();
            boundFirst.Add(this);
            var vnormal = Vector2.Normalize(lv);
            // The larger component picks the axis, and a tie such as (1, 1) goes vertical. A zero
            // lv normalizes to NaN, so both tests fail and control ends in the last branch.
            if (vnormal.X * vnormal.X > vnormal.Y * vnormal.Y)
            {
                // Width grows by HorizontalSearchRange. For a leftward vector X also moves left by
                // the same amount, so the extra area lies on the left; otherwise it lies on the
                // right.
                orgrect.Width = orgrect.Width + HorizontalSearchRange;
                if (vnormal.X<0)
                {
                    orgrect.X = orgrect.X - HorizontalSearchRange;
                    // Squared distance from b's right edge to a's left edge, plus the offset
                    // between vertical centers. For example, a.Left 500, b.Right 450 and centers
                    // at 100 and 130 give 50² + 30² = 3400.
                    ret = (a, b) => (new Vector2((a.Left - b.Right), (a.Center.Y - b.Center.Y))).LengthSquared();
                }
                else
                {
                    ret = (a, b) => new Vector2((b.Left - a.Right), (a.Center.Y - b.Center.Y)).LengthSquared();
                }
                return boundFirst;
            }
            // Height grows by VerticalSearchRange. A positive Y also moves Y back by that amount,
            // so the extra area lies toward smaller Y; otherwise it lies toward larger Y.
            orgrect.Height = orgrect.Height + VerticalSearchRange;
            if (vnormal.Y > 0)
            {
                orgrect.Y = orgrect.Y - VerticalSearchRange;
                // Gap from b's bottom to a's top, plus the offset between horizontal centers.
                ret = (a, b) => new Vector2((a.Center.X - b.Center.X), (a.Top - b.Bottom)).LengthSquared();
                return boundFirst;
            }
            // Gap from a's bottom to b's top, for candidates at larger Y.
            ret = (a, b) => new Vector2((b.Center.X - a.Center.X), (b.Top - a.Bottom)).LengthSquared();
            return boundFirst;
        }
    }
}
