using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Input;

namespace Lander
{
    /// <summary>
    /// One sprite of a menu's sprite sheet shown at a point of a layer; a click on its opaque pixels calls Clicked.
    /// </summary>
    public sealed class Sprite : InputElement
    {
        private readonly int type;
        private int x;
        private int y;
        private bool visible = true;
        private VertexPositionColorTexture[] quadVertices = new VertexPositionColorTexture[4];

        public Action<Sprite, ButtonBinding> Clicked;

        public Sprite(MenuBase menu, int layer, int type)
            : base(menu, layer)
        {
            this.type = type;
            enabled = true;
            menu.RegisterFocusable(this);
        }

        public void SetX(int value)
        {
            x = value;
        }

        public void SetY(int value)
        {
            y = value;
        }

        public bool IsActive
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public override bool IsVisible
        {
            get { return visible; }
            set { visible = value; }
        }

        public override void Update()
        {
        }

        public override void Render(ISpriteBatch batch, GraphicsDevice device, GameTime gameTime, bool selected)
        {
            batch.DrawQuads(Slot, get_Layout().GetSpriteIndex(type), 0, x, y, 0f, Color.White, 0, quadVertices);
            batch.Flush(quadVertices);
        }

        public override bool HitTest(ref Point point)
        {
            if (!visible)
                return false;
            point = new Point(x, y);
            return true;
        }

        public override bool IsButtonDown(Buttons button)
        {
            return false;
        }

        public override bool HandleThumbstick(PlayerIndex player, float pointX, float pointY)
        {
            return visible && enabled && get_Layout().Contains(pointX, pointY, type, 0, x, y);
        }

        public override bool HandleButtonPress(PlayerIndex player, float pointX, float pointY, Buttons button)
        {
            if (!HandleThumbstick(player, pointX, pointY))
                return false;
            if (Clicked != null)
                Clicked(this, new ButtonBinding(player, button));
            return true;
        }

        public override void ButtonReleased(PlayerIndex player, Buttons button)
        {
        }

        public override void ProcessInput(StickInput input)
        {
        }

        public override void GetBounds(out Rectangle bounds)
        {
            get_Layout().GetBounds(type, 0, x, y, out bounds);
            Point origin = owner.Origin;
            bounds.X += origin.X;
            bounds.Y += origin.Y;
        }

        public override void GetInnerBounds(out Rectangle bounds)
        {
            GetBounds(out bounds);
        }

        public override void GetTransform(out Matrix transform)
        {
            Matrix translation = Matrix.CreateTranslation(x, y, 0f);
            Matrix layerMatrix;
            owner.GetMatrix(Slot, out layerMatrix);
            Matrix.Multiply(ref translation, ref layerMatrix, out transform);
        }

        public override void GetInverseTransform(out Matrix transform)
        {
            GetTransform(out transform);
            Matrix.Invert(ref transform, out transform);
        }
    }
}
