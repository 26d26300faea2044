/*
 * Cycle script kinds that a runner loads and queues per observer.
 */
namespace ELBELIA.Devices.Scripting
{
    public enum CycleScriptType
    {
        Plot,
        Strip,
        Flush
    }
}
