using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.Input;

namespace Lander
{
    /// <summary>
    /// Counts what is left of a landed ship into the score, item by item (air, then fuel), a unit a step:
    /// each unit adds its rate to the HUD's score with a tick sound, each item done plays the item sound.
    /// The items and what remains of them are shown in the middle of the screen.
    /// </summary>
    internal sealed class LandingTally : IDisposable
    {
        private const int TextTop = 300;
        private const int LineHeight = 32;

        private readonly ShipHud hud;
        private readonly List<Item> items;
        private readonly TransformMenu layer;
        private readonly int font;
        private readonly SoundEmitterPool sounds = new SoundEmitterPool(2);
        private EmitterState emitter = new EmitterState() { Volume = 1f };
        private int current;

        private sealed class Item
        {
            public string Name;
            public int Remaining;
            public float Rate;
            public float Points;
            public RevealingText Label;
        }

        public LandingTally(ShipHud hud, int capacity)
        {
            GameSession session = GameSession.Instance;
            this.hud = hud;
            items = new List<Item>(capacity);
            layer = new TransformMenu(session.GetRenderContext(), 1, session.GetLanderAtlas());
            font = session.GetLanderAtlas().get_MapResource().GetFontIndex("HUDSmall");
        }

        public void Add(string name, int amount, float rate)
        {
            Item item = new Item();
            item.Name = name;
            item.Remaining = amount;
            item.Rate = rate;
            item.Label = layer.AddOverlay(0, font, Color.White, 32, 0, 0);
            item.Label.Position = new Vector2(640, TextTop + items.Count * LineHeight);
            item.Label.Scale = SortOrder.Descending;
            item.Label.SetText(name + " " + amount);
            items.Add(item);
        }

        public bool IsFinished()
        {
            return current >= items.Count;
        }

        public void Update(GameTime gameTime)
        {
            if (IsFinished())
                return;
            Item item = items[current];
            if (item.Remaining > 0)
            {
                item.Remaining--;
                item.Points += item.Rate;
                int whole = (int)item.Points;
                item.Points -= whole;
                hud.SetScore(hud.GetScore() + whole);
                item.Label.SetText(item.Name + " " + item.Remaining);
                sounds.Activate(0, EffectsManager.FxAudio.ScoreTick, ref emitter);
            }
            if (item.Remaining == 0)
            {
                sounds.Activate(1, EffectsManager.FxAudio.ScoreItem, ref emitter);
                current++;
            }
        }

        public void Draw(GameTime gameTime)
        {
            GameSession session = GameSession.Instance;
            Matrix identity = Matrix.Identity;
            session.GetRenderContext().Begin((RenderContext)session.GetSecondaryTarget().GetCamera(), ref identity);
            layer.DrawLayer(PlayerIndex.One, 0, session.GetSecondaryTarget().GraphicsDevice, gameTime);
            session.GetRenderContext().End();
        }

        public void Dispose()
        {
            sounds.ResetAll();
        }
    }
}
