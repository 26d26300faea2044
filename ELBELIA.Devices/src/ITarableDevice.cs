/*
 * Tare with a warning event, a tared event, and a setting to halt on tare warnings.
 */
using System;

namespace ELBELIA.Devices
{
    public interface ITarableDevice
    {
        event EventHandler<TareWarningEventArgs> TareWarning;
        event EventHandler Tared;

        bool HaltOnTareWarning { get; set; }

        void Tare();
   }
}
