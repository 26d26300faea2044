/*
 * Contract for a script runner. Scripts are loaded from a string or a file, keyed by device script
 * type or by cycle script type plus an observer number, and then queued with optional variables.
 * Custom scripts are queued directly. Events report when scripts start and complete. Queries tell
 * whether a script of a given kind exists, is queued or is running. A header, module paths,
 * variables and assemblies form the runner's shared setup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;


namespace ELBELIA.Devices.Scripting
{
    public interface IDeviceScriptRunner
    {
        event EventHandler<ScriptCompletedEventArgs> CustomScriptCompleted;
        event EventHandler<CycleScriptCompletedEventArgs> CycleScriptCompleted;
        event EventHandler<CycleScriptStartingEventArgs> CycleScriptStarting;
        event EventHandler<DeviceScriptCompletedEventArgs> DeviceScriptCompleted;
        event EventHandler<DeviceScriptStartingEventArgs> DeviceScriptStarting;

        bool HasRunningScript { get; }
        IScriptHeader Header { get; }
        IList<String> ModulePaths { get; }

        IList<ScriptVariable> Variables { get; }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void QueueCustomScript(String script, params ScriptVariable[] scriptVariables);

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void QueueCustomScriptFromFile(String file, params ScriptVariable[] scriptVariables);

        void AddModulePath(String path);
        void AddVariable(ScriptVariable variable);
        /// <summary>
        /// Dispose is declared directly, not through IDisposable, so a using statement cannot take
        /// a variable of this interface type.
        /// </summary>
        void Dispose();
        Boolean HasCycleScript(CycleScriptType cycleScriptType, Int32 observer);
        Boolean HasDeviceScript(DeviceScriptType deviceScriptType);
        Boolean HasRunningOrQueuedCycleScript(CycleScriptType cycleScriptType, Int32 observer);
        Boolean HasRunningOrQueuedDeviceScript(DeviceScriptType deviceScriptType);
        void LoadAssembly(String assemblyName);
        void LoadAssembly(Assembly assembly);

        /// <summary>
        /// Localizable(false) marks the script text as not meant for translation.
        /// </summary>
        void LoadCycleScript(CycleScriptType cycleScriptType, Int32 observer,
            [Localizable(false)] String script);

        void LoadCycleScriptFromFile(CycleScriptType cycleScriptType, Int32 observer, String file);
        void LoadDeviceScript(DeviceScriptType deviceScriptType, String script);
        void LoadDeviceScriptFromFile(DeviceScriptType deviceScriptType, String file);
        void QueueCycleScript(CycleScriptType cycleScriptType, Int32 observer, params ScriptVariable[] scriptVariables);
        void QueueDeviceScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables);
        void Suspend();
    }
}
