/*
 * A single timed WaitOne that returns a bool, abstracting a wait for callers.
 */
namespace ELBELIA.Devices
{
    public interface IWaitHandle
    {
        bool WaitOne(int timeout);
    }
}
