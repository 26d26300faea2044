
/*
 * Progress report for a sampling cycle that adds the sub-sample position to the cycle data held by
 * CollectionEventArgs; both added values are fixed at construction.
 */
namespace ELBELIA.Devices
{
    public class SubSampleEventArgs : CollectionEventArgs
    {
        /// <summary>
        /// Shorthand that passes false for flushCycle.
        /// </summary>
        public SubSampleEventArgs(int observer, int currentCycle, int completedCycles, int currentSubSample,
            int completedSubSamples)
            : this(observer, currentCycle, completedCycles, false, currentSubSample, completedSubSamples)
        {
        }

        public SubSampleEventArgs(int observer, int currentCycle, int completedCycles, bool flushCycle, int currentSubSample,
            int completedSubSamples)
            : base(observer, currentCycle, completedCycles, flushCycle)
        {
            CurrentSubSample = currentSubSample;
            CompletedSubSamples = completedSubSamples;
        }

        public int CurrentSubSample { get; private set; }
        public int CompletedSubSamples { get; private set; }
    }
}
