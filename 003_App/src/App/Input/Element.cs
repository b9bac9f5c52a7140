using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Input
{
    /// <summary>
    /// An item drawn on one layer (Slot) of a menu. The menu draws it while it is visible;
    /// a VisibilityTest, when set, decides that each time it is drawn.
    /// </summary>
    public abstract class Element
    {
        public readonly int Slot;
        public readonly MenuBase owner;
        public Func<bool> VisibilityTest;

        protected Element(MenuBase menu, int slot)
        {
            this.owner = menu;
            this.Slot = slot;
        }

        public abstract bool IsVisible { get; set; }

        public abstract void Update();

        public abstract void Render(ISpriteBatch batch, GraphicsDevice device, GameTime gameTime, bool selected);

        /// <summary>
        /// Gives the point of the item the cursor goes to; false when it has none.
        /// </summary>
        public abstract bool HitTest(ref Point point);
    }

    /// <summary>
    /// A menu item that takes the focus and the player's input.
    /// </summary>
    public abstract class InputElement : Element
    {
        public int Priority;
        protected bool enabled;

        protected InputElement(MenuBase menu, int slot) : base(menu, slot)
        {
        }

        /// <summary>
        /// The sprite sheet of the menu's sprite map.
        /// </summary>
        public SpriteSheet get_Layout()
        {
            return owner.CurrentTransform.get_Drawer();
        }

        public abstract bool IsButtonDown(Buttons button);

        public abstract bool HandleThumbstick(PlayerIndex player, float x, float y);

        public abstract bool HandleButtonPress(PlayerIndex player, float x, float y, Buttons button);

        public abstract void ButtonReleased(PlayerIndex player, Buttons button);

        public abstract void ProcessInput(StickInput input);

        public abstract void GetBounds(out Rectangle bounds);

        public abstract void GetInnerBounds(out Rectangle bounds);

        public abstract void GetTransform(out Matrix transform);

        public abstract void GetInverseTransform(out Matrix transform);
    }
}
