using System;

namespace Lander
{
    /// <summary>
    /// Keeps the current phase and reports phase changes.
    /// </summary>
    internal sealed class PhaseTracker
    {
        /// <summary>
        /// Starts as Idle, the enum's zero value.
        /// </summary>
        private Phase _Phase;

        /// <summary>
        /// Raised with the old and the new phase before the phase changes.
        /// </summary>
        public event Action<Phase, Phase> PhaseChanged;

        /// <summary>
        /// The current phase.
        /// </summary>
        public Phase CurrentPhase
        {
            get { return _Phase; }
            set
            {
                // Setting the current phase again raises nothing.
                if (_Phase == value)
                    return;
                // Handlers run before the assignment, so they still see the old CurrentPhase, and
                // if one throws, the phase stays unchanged.
                if (PhaseChanged != null)
                    PhaseChanged(_Phase, value);
                _Phase = value;
            }
        }

        /// <summary>
        /// Sets the phase without raising PhaseChanged.
        /// </summary>
        public void SetPhaseSilently(Phase phase)
        {
            _Phase = phase;
        }

        public enum Phase
        {
            Idle = 0,
            Loading = 1,
            Running = 2,
            Closing = 3,
        }
    }
}
