/*
 * Turns positions that arrive once per variable-length frame into evenly spaced steps of 1/speed
 * seconds. Each step sends an interpolated position and the frame's velocity to the target. Unused
 * time is carried over in m_deltaTime, so the steps stay evenly spaced across frames.
 */
using Microsoft.Xna.Framework;

namespace App.Input
{
    public sealed class FixedStepMover
    {
        private IMoveTarget m_target;
        private float m_invspeedTime;
        private Vector3 m_cameraPos;
        private float m_deltaTime;
        public FixedStepMover(IMoveTarget target, float speed, Vector3 position)
        {
            m_target = target;
            m_invspeedTime = 1f / speed;
            m_cameraPos = position;
        }
        public void Advance(GameTime gameTime, Vector3 position)
        {
            var second = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (second > 0)
            {
                var dv3 = (position - m_cameraPos) / second;
                var m = m_deltaTime + second;
                var d = -m_deltaTime;
                // With speed 100 (interval 0.01), a carry of 0 and a 0.025 s frame, this steps at
                // t = 0.4 and t = 0.8 and keeps 0.005 for the next call.
                while (m> m_invspeedTime)
                {
                    d += m_invspeedTime;
                    m -= m_invspeedTime;
                    var t = d / second;
                    var pos3d = Vector3.Lerp(m_cameraPos, position,t);
                    m_target.SetPosition(ref pos3d, ref dv3);
                }
                m_deltaTime = m;
            }
            m_cameraPos = position;
        }
    }
}
