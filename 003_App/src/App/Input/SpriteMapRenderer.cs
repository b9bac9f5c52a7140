/*
 * Wraps a sprite map resource and its sprite sheet so callers can draw whole sprites, single
 * frames, transformed quads and normal-mapped vertices without touching either directly.
 * Subclasses supply content loading through LoadContent. Every draw method dereferences
 * spriteMapResource or spriteSheet, so both have to be assigned before any drawing. Each draw
 * method forwards its arguments unchanged, adding the resource's SpriteMap texture where the
 * callee takes one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;

namespace App.Input
{
    public abstract class SpriteMapRenderer
    {
        protected SpriteMapResource spriteMapResource;
        protected SpriteSheet spriteSheet;

        public abstract void LoadContent(GraphicsDevice d, ContentManager b);

        public SpriteMapResource get_MapResource() { return spriteMapResource; }
        public SpriteSheet get_Drawer() { return spriteSheet; }

        /// <summary>
        /// Goes through get_Drawer, which returns the same spriteSheet field that the other draw
        /// methods use directly.
        /// </summary>
        public void DrawSprite(RenderTarget e, int f, bool g) { get_Drawer().DrawAllItems(e, f, g); }
        public void DrawSpriteFrame(RenderTarget e, int f, int g, bool h) { get_Drawer().DrawGroup(e, f, g, h); }

        public void DrawTransformed(
            int e1, int f1, int g1, int h1,
            ref Matrix     m2,
                Color      c3,
                int        e4,
                VertexPositionColorTexture[] vertecies)
        {

            spriteSheet.DrawColored
                  (spriteMapResource.SpriteMap,
                   e1, f1,
                   g1,  h1,
                                               ref m2,
                    c3, e4, vertecies);
        }

        /// <summary>
        /// Takes a Rectangle in place of the second pair of integers and forwards it to the
        /// matching DrawColored overload.
        /// </summary>
        public void DrawTransformed(
            int e1, int f1,
            Rectangle   r1,
            ref Matrix     m2,
                Color      c3,
                int        e4,
               VertexPositionColorTexture[] vertecies)
        {

            spriteSheet.DrawColored
                  (spriteMapResource.SpriteMap,
                   e1, f1,
                   r1,
                                               ref m2,
                    c3, e4, vertecies);
        }


        public void DrawMapped(
            int e1, int f1, int g1, int h1,
            ref Matrix     m2,
                int        e3,
                VertexPositionColorTexture[] vertecies)
        {

            spriteSheet.DrawTransformed
                  (spriteMapResource.SpriteMap,
                   e1, f1,  g1,  h1,
                       ref m2,  e3, vertecies);
        }

        public void DrawMapped(
            int e1, float f1,
            ref Matrix     m2,
                int        c3,
                VertexPositionColorTexture[] vertecies)
        {

            // Unlike the other DrawMapped, this overload forwards one int and one float to
            // DrawTransformedAtProgress instead of four ints to DrawTransformed.
            spriteSheet.DrawTransformedAtProgress
                  (spriteMapResource.SpriteMap,
                   e1, f1,
                       ref m2,  c3, vertecies);
        }



        public void DrawNormalMapped
            (RenderTarget e,
             VertexPositionColorTexture[]     f)
        {
            // The render target receives both the sprite map and its normal map from the same
            // spriteMapResource.
            e.DrawNormalMapped(spriteMapResource.SpriteMap, spriteMapResource.NormalMap, f);
        }

        public void DrawNormalMapped
            (RenderTarget e,
             VertexPositionColorTexture[]    f,
             int                             g, int h)
        {
            e.DrawNormalMapped(spriteMapResource.SpriteMap, spriteMapResource.NormalMap, f, g, h);
        }
    }
}
