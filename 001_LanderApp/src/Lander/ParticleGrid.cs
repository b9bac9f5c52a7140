/*
 * Tiles a width-by-height block of particle cells that share one emitter, and shifts them all
 * together relative to a supplied vector. Each cell receives the full tiled width and height as
 * its step, so a cell that moves jumps across the whole block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;
using App.Input;
using Geometry;

namespace Lander
{
    sealed class ParticleGrid
    {
        ParticleEmitter m_Emitter;
        ParticleCell[,] m_CoordGrid;
        int m_iHeightCount;
        int m_iWidthCount;

        public ParticleGrid(BatchContext device, SpriteMapResource sr, int iWidthCount, int iHeightCount)
        {
            this.m_iWidthCount = iWidthCount;
            this.m_iHeightCount = iHeightCount;

            m_Emitter = new ParticleEmitter(device, sr, 100, 100);
            // Many tiny particles heavily skewed toward the small end, plus a few of one fixed
            // size.
            m_Emitter.Bursts.Add(new ParticleBurst(2500, new FloatRange(0.005f, 0.02f), 50));
            m_Emitter.Bursts.Add(new ParticleBurst(50, new FloatRange(0.03f, 0.03f), 2));

            m_CoordGrid = new ParticleCell[iWidthCount, iHeightCount];

            for (int x = 0; x < iWidthCount; x++)
            {
                for (int y = 0; y < iHeightCount; y++)
                {
                    // The seed x + y * width is distinct for each cell, so cells differ from one
                    // another, yet each one rebuilds identically.
                    m_CoordGrid[x, y] = new ParticleCell(m_Emitter, x + y * iWidthCount, x, y);
                }
            }
        }

        public void Push(Vector2 deviceVector)
        {
            // Full grid span: for example, 3 cells across gives 3 * 100 * 2 = 600.
            float _fCameraEdgeVectorXDelta = m_iWidthCount * m_Emitter.HalfWidth * 2.0f;
            float _fCameraEdgeVectorYDelta = m_iHeightCount * m_Emitter.HalfHeight * 2.0f;

            for (int x = 0; x < m_iWidthCount; x++)
                for (int y = 0; y < m_iHeightCount; y++)
                    m_CoordGrid[x, y].PushFrom(deviceVector, _fCameraEdgeVectorXDelta, _fCameraEdgeVectorYDelta);
        }

        public void Draw()
        {
            for (int x = 0; x < m_iWidthCount; x++)
                for (int y = 0; y < m_iHeightCount; y++)
                    m_CoordGrid[x, y].Draw();
        }
    }
}
