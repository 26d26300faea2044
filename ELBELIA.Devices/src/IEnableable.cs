/*
 * Enable and disable with paired events: Enabling and Disabling carry CancelEventArgs, while
 * Enabled and Disabled report the change. One Disable overload takes a flag for whether to raise
 * the disable events.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Devices
{
    public interface IEnableable
    {
        event EventHandler<DisabledEventArgs> Disabled;
        event EventHandler<CancelEventArgs> Disabling;
        event EventHandler<EnabledEventArgs> Enabled;
        event EventHandler<CancelEventArgs> Enabling;

        bool IsEnabled { get; }
        void Disable();
        void Disable(bool raiseDisableEvents);
        void Enable();
    }
}
