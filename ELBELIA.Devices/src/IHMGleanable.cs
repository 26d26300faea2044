/*
 * Glean mode with enter and exit calls, an active flag, and start and stop events.
 */
using System;

namespace ELBELIA.Devices
{
    public interface IHMGleanable
    {
        bool IsGleanModeActive { get; }

        void EnterGlean();
        void ExitGlean();

        event EventHandler GleanStarted;
        event EventHandler GleanStopped;
    }
}
