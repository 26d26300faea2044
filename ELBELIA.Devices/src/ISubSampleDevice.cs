/*
 * Reports subsamples through start and complete events, with the current subcycle and the maximum
 * subsample count.
 */
using System;

namespace ELBELIA.Devices
{
    public interface ISubSampleDevice
    {
        event EventHandler<SubSampleEventArgs> SubSampleStarted;
        event EventHandler<SubSampleEventArgs> SubSampleCompleted;
        int CurrentSubCycle { get; }
        int MaxSubSampleCount { get; }
    }
}
