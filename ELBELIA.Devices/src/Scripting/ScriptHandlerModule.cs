/*
 * Exposes flat static functions, each taking a ScriptedDevice, that start one kind of script on
 * that device's ScriptRunner. The run_ functions go through the DeviceScriptRunnerExtensions
 * helpers. They block until the matching completion event arrives and throw on abort or failure.
 * The queue_ functions call the runner's queue methods directly and return without waiting for the
 * script or seeing its status.
 */
namespace ELBELIA.Devices.Scripting
{
    public static class ScriptHandlerModule
    {
        /// <summary>
        /// Uses the callback-free RunDeviceScript overload, so no completion arguments reach the
        /// caller; only a thrown exception signals an aborted or failed script.
        /// </summary>
        public static void run_calibration_script(ScriptedDevice device)
        {
            device.ScriptRunner.RunDeviceScript(DeviceScriptType.Calibration);
        }

        public static void run_collection_setup_script(ScriptedDevice device)
        {
            device.ScriptRunner.RunDeviceScript(DeviceScriptType.CollectionSetup);
        }

        public static void run_countdown_script(ScriptedDevice device)
        {
            device.ScriptRunner.RunDeviceScript(DeviceScriptType.Countdown);
        }

        public static void run_initialization_script(ScriptedDevice device)
        {
            device.ScriptRunner.RunDeviceScript(DeviceScriptType.Initialization);
        }

        public static void run_tare_script(ScriptedDevice device)
        {
            device.ScriptRunner.RunDeviceScript(DeviceScriptType.Tare);
        }

        /// <summary>
        /// No ScriptVariable values are supplied, so the cycle script receives an empty variables
        /// array; observer is passed through unchanged.
        /// </summary>
        public static void run_plot_script(ScriptedDevice device, int observer)
        {
            device.ScriptRunner.RunCycleScript(CycleScriptType.Plot, observer);
        }

        public static void run_strip_script(ScriptedDevice device, int observer)
        {
            device.ScriptRunner.RunCycleScript(CycleScriptType.Strip, observer);
        }

        public static void run_flush_script(ScriptedDevice device, int observer)
        {
            device.ScriptRunner.RunCycleScript(CycleScriptType.Flush, observer);
        }
        
        /// <summary>
        /// The string is handed to the runner as script text; the _from_file variant below passes a
        /// path to the file-based queue method instead.
        /// </summary>
        public static void run_custom_script(ScriptedDevice device, string script)
        {
            device.ScriptRunner.RunCustomScript(script);
        }

        public static void run_custom_script_from_file(ScriptedDevice device, string scriptFilePath)
        {
            device.ScriptRunner.RunCustomScriptFromFile(scriptFilePath);
        }

        /// <summary>
        /// Returns as soon as the script is queued; nothing here subscribes to
        /// DeviceScriptCompleted, so a later abort or failure is not reported to this caller.
        /// </summary>
        public static void queue_calibration_script(ScriptedDevice device)
        {
            device.ScriptRunner.QueueDeviceScript(DeviceScriptType.Calibration);
        }

        public static void queue_collection_setup_script(ScriptedDevice device)
        {
            device.ScriptRunner.QueueDeviceScript(DeviceScriptType.CollectionSetup);
        }

        public static void queue_countdown_script(ScriptedDevice device)
        {
            device.ScriptRunner.QueueDeviceScript(DeviceScriptType.Countdown);
        }

        public static void queue_initialization_script(ScriptedDevice device)
        {
            device.ScriptRunner.QueueDeviceScript(DeviceScriptType.Initialization);
        }

        public static void queue_tare_script(ScriptedDevice device)
        {
            device.ScriptRunner.QueueDeviceScript(DeviceScriptType.Tare);
        }

        /// <summary>
        /// Calls QueueCycleScript with only the type and observer, supplying no variables.
        /// </summary>
        public static void queue_plot_script(ScriptedDevice device, int observer)
        {
            device.ScriptRunner.QueueCycleScript(CycleScriptType.Plot, observer);
        }

        public static void queue_strip_script(ScriptedDevice device, int observer)
        {
            device.ScriptRunner.QueueCycleScript(CycleScriptType.Strip, observer);
        }

        public static void queue_flush_script(ScriptedDevice device, int observer)
        {
            device.ScriptRunner.QueueCycleScript(CycleScriptType.Flush, observer);
        }

        public static void queue_custom_script(ScriptedDevice device, string script)
        {
            device.ScriptRunner.QueueCustomScript(script);
        }

        /// <summary>
        /// Like the other queue_ functions, this neither waits for the script nor checks its
        /// outcome.
        /// </summary>
        public static void queue_custom_script_from_file(ScriptedDevice device, string scriptFilePath)
        {
            device.ScriptRunner.QueueCustomScriptFromFile(scriptFilePath);
        }
    }
}
