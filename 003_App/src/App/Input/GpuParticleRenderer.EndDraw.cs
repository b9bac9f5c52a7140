namespace App.Input
{
    public sealed partial class GpuParticleRenderer
    {
        /// <summary>
        /// Ends a draw: the next draw fills the other vertex buffer, and the particles whose time is up,
        /// oldest first, leave the ring.
        /// </summary>
        private void EndDraw()
        {
            bufferIndex = (bufferIndex + 1) % 2;
            while (FirstIndex != NextIndex && particles[FirstIndex].IsExpired(Elapsed))
            {
                FirstIndex++;
                if (FirstIndex == particles.Length)
                {
                    FirstIndex = 0;
                }
            }
        }
    }
}
