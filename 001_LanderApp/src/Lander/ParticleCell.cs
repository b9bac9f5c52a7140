/*
 * Generates a static field of randomly placed, rotated, scaled and faded sprite particles into one
 * vertex batch per cell, then moves that batch as a whole. A ParticleEmitter holds the shared
 * sprite map, the cell half-extents and the bursts. Each ParticleCell reads these once at
 * construction, writes six vertices per particle and sets its world offset from its grid position.
 * After that, PushFrom shifts the world translation in whole steps and Draw flushes the prebuilt
 * vertices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using App.Input;
using Geometry;

namespace Lander
{
    /// <summary>
    /// One group of particles: Count of them, each getting a size parameter from SpeedRange after a
    /// uniform random is raised to the power Curve.
    /// </summary>
    struct ParticleBurst
    {
        public int Count;
        public FloatRange SpeedRange;
        public float Curve;

        public ParticleBurst(int _iCount, FloatRange _ScaleRange, float _fCurve)
        {
            this.Count = _iCount;
            this.SpeedRange = _ScaleRange;
            this.Curve = _fCurve;
        }
    }

    sealed class ParticleEmitter
    {
        public BatchContext Context;
        public SpriteMapResource SpriteMap;
        public float HalfWidth, HalfHeight;
        public List<ParticleBurst> Bursts = new List<ParticleBurst>();

        public ParticleEmitter(BatchContext device, SpriteMapResource sr, float _fHalfWidth, float _fHalfHeight)
        {
            Context = device;
            SpriteMap = sr;
            this.HalfWidth = _fHalfWidth;
            this.HalfHeight = _fHalfHeight;
        }

        /// <summary>
        /// Sum of every burst's Count, used to size each cell's vertex buffer.
        /// </summary>
        public int GetTotalCount()
        {
            int _iTotalCount = 0;
            foreach (ParticleBurst item in this.Bursts)
                _iTotalCount += item.Count;
            return _iTotalCount;
        }
    }


    sealed class ParticleCell
    {
        TexturedSpriteBatch m_ParticleBatch;

        public ParticleCell(ParticleEmitter emitter, int iRandSeed, int _iWidthPos, int _iHeightPos)
        {
            // create sprite batch
            int iTotalCount = emitter.GetTotalCount();
            // Six vertex slots per particle, matching the i * 6 offsets that RenderOneSpriteItem
            // writes at.
            this.m_ParticleBatch = new TexturedSpriteBatch(emitter.Context, iTotalCount * 6);
            this.m_ParticleBatch.Texture = emitter.SpriteMap.SpriteMap;
            // Depth is tested but not written, and blending uses straight alpha, so overlapping
            // translucent particles do not hide each other through the depth buffer.
            this.m_ParticleBatch.DepthState = DepthStencilState.DepthRead;
            this.m_ParticleBatch.Blend = BlendState.NonPremultiplied;

            // create the item

            Random rand = new Random(iRandSeed);
            foreach (ParticleBurst item in emitter.Bursts)
            {
                VertexPositionColorTexture[] _AllVert = new VertexPositionColorTexture[item.Count * 6];

                // Frames come only from the first sprite item, so the map needs at least one item.
                int _iFrameCount = emitter.SpriteMap.SpriteItems[0].FrameCount;
                for (int i = 0; i < item.Count; i++)
                {
                    int _iItemIndex = rand.Next(_iFrameCount);

                    // Uniform position within the cell: with HalfWidth 100, the offset runs from
                    // -100 up to 100.
                    Matrix _Position = Matrix.CreateTranslation(
                        (float)rand.NextDouble() * emitter.HalfWidth * 2 - emitter.HalfWidth,
                        (float)rand.NextDouble() * emitter.HalfHeight * 2 - emitter.HalfHeight, 0);


                    float fRandX = (float)rand.NextDouble();
                    // Curve skews sizes toward the low end. With Curve 50, a random 0.9 becomes
                    // about 0.005 and even 0.99 gives only about 0.6, so large parameters are
                    // rare.
                    float _FloatDelta = (float)Math.Pow(fRandX, item.Curve);
                    float _fCurrentScale = item.SpeedRange.Lerp(_FloatDelta);

                    // XNA multiplies row vectors, so each quad is rotated first, then scaled, then
                    // moved to its position.
                    Matrix _Orientation = Matrix.CreateRotationZ((float)rand.NextDouble() * MathHelper.Pi * 2) * Matrix.CreateScale(_fCurrentScale)
                        * _Position;

                    Color _mycolor = Color.White;
                    // Alpha falls between 15 and 254, so no particle is fully transparent.
                    _mycolor.A = (byte)((float)rand.NextDouble() * 240f + 15f);

                    SpriteQuadWriter.RenderOneSpriteItem(emitter.SpriteMap.SpriteMap,
                        emitter.SpriteMap.SpriteItems[0], _iItemIndex, 0, 0,
                        ref _Orientation, _mycolor, i * 6, _AllVert);
                }

                this.m_ParticleBatch.AppendTriangles(_AllVert);
            }


            // Cells tile edge to edge: cell (2, 1) with half-extents 100 sits at (400, 200),
            // pushed back in depth by s_fBaseZOffset.
            Matrix zOffsetMatrix = Matrix.CreateTranslation(
                new Vector3(_iWidthPos * emitter.HalfWidth * 2, _iHeightPos * emitter.HalfHeight * 2,
                    s_fBaseZOffset));

            this.m_ParticleBatch.SetWorld(ref zOffsetMatrix);
        }

        static float s_fBaseZOffset = -0.25f;

        public void Draw()
        {
            this.m_ParticleBatch.Flush();
        }

        internal void PushFrom(Vector2 deviceVector, float edgeDeltaX, float edgeDeltaY)
        {
            Matrix _currentMatrix = this.m_ParticleBatch.GetWorldMatrix();

            Vector3 _currentVec = _currentMatrix.Translation;
            Vector3 _tempVec = _currentVec;


            // Every test reads the unmodified position, so if both X tests pass the minus shift
            // wins. A call moves the cell by at most one edgeDelta per axis.
            if (Easing.WithInRangeMax(deviceVector.X, _currentVec.X, _currentVec.X + edgeDeltaX))
            {
                _tempVec.X = _currentVec.X + edgeDeltaX;
            }
            if (Easing.WithInRangeMax(deviceVector.X, _currentVec.X, _currentVec.X - edgeDeltaX))
            {
                _tempVec.X = _currentVec.X - edgeDeltaX;
            }

            if (Easing.WithInRangeMax(deviceVector.Y, _currentVec.Y, _currentVec.Y + edgeDeltaY))
            {
                _tempVec.Y = _currentVec.Y + edgeDeltaY;
            }
            if (Easing.WithInRangeMax(deviceVector.Y, _currentVec.Y, _currentVec.Y - edgeDeltaY))
            {
                _tempVec.Y = _currentVec.Y - edgeDeltaY;
            }

            _currentMatrix.Translation = _tempVec;

            this.m_ParticleBatch.SetWorld(ref _currentMatrix);
        }
    }
}
