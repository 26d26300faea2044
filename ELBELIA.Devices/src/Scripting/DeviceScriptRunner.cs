using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ELBELIA.Devices.Properties;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
    {
    /// <summary>
    /// Provides a base class for device script runners.
    /// </summary>
    public class DeviceScriptRunner : IDisposable, IDeviceScriptRunner
        {
        #region Fields

        private readonly object _schedulerLock = new object();

        private readonly object _scriptLock = new object();

        private readonly Dictionary<CycleScriptKey, CompiledCode> _cycleScripts;

        private readonly Dictionary<DeviceScriptType, CompiledCode> _deviceScripts;

        private readonly Dictionary<int, Dictionary<CycleScriptType, int>> _inProcessCycleScripts;

        private readonly List<DeviceScriptType> _inProcessDeviceScripts;

        private readonly string _schedulerName;

        private readonly List<ScriptVariable> _scriptVariables;

        private PythonEngineWrapper _engineWrapper;

        private bool _initialized;

        private ScriptHeader _scriptHeader;

        private ScriptTaskScheduler _taskScheduler;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceScriptRunner"/> class.
        /// </summary>
        public DeviceScriptRunner(string deviceName)
            {
            this._schedulerName = String.Format(
                CultureInfo.InvariantCulture,
                "{0} Script",
                deviceName);
            this._scriptVariables = new List<ScriptVariable>();
            this._cycleScripts = new Dictionary<CycleScriptKey, CompiledCode>();
            this._inProcessCycleScripts = new Dictionary<int, Dictionary<CycleScriptType, int>>();
            this._deviceScripts = new Dictionary<DeviceScriptType, CompiledCode>();
            this._inProcessDeviceScripts = new List<DeviceScriptType>();
            }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a custom script has completed.
        /// </summary>
        public event EventHandler<ScriptCompletedEventArgs> CustomScriptCompleted;

        /// <summary>
        /// Occurs when a cycle script has completed.
        /// </summary>
        public event EventHandler<CycleScriptCompletedEventArgs> CycleScriptCompleted;

        /// <summary>
        /// Occurs when a cycle script is about to start.
        /// </summary>
        public event EventHandler<CycleScriptStartingEventArgs> CycleScriptStarting;

        /// <summary>
        /// Occurs when a device script has completed.
        /// </summary>
        public event EventHandler<DeviceScriptCompletedEventArgs> DeviceScriptCompleted;

        /// <summary>
        /// Occurs when a device script is about to start.
        /// </summary>
        public event EventHandler<DeviceScriptStartingEventArgs> DeviceScriptStarting;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether there are currently scripts running.
        /// </summary>
        /// <value><see langword="true"/> if the device has at least one running script; otherwise, <see langword="false"/>.</value>
        /// <remarks>This property returns <see langword="true"/> if the device has at least one running script.</remarks>
        public virtual bool HasRunningScript
            {
            get
                {
                lock (this._scriptLock)
                    {
                    return this._taskScheduler != null && this._taskScheduler.CurrentlyExecutingTask;
                    }
                }
            }

        /// <summary>
        /// Gets the script header.
        /// </summary>
        /// <value>The script header or <see langword="Nothing"/> if there is none.</value>
        /// <remarks>
        /// To add or edit commands and arguments that are prepended to all device scripts
        /// created by this device, call the <b>Add</b> or <b>Edit</b>  method on the <b>Header</b> property.
        /// </remarks>
        public IScriptHeader Header
            {
            get
                {
                if (!this.Initialized)
                    {
                    this.Initialize();
                    }
                return this._scriptHeader;
                }
            }

        /// <summary>
        /// Gets a list of paths where external Python scripts will be loaded.
        /// </summary>
        /// <value>A list of paths where external Python scripts will be loaded.</value>
        /// <remarks>
        /// When you call the <see cref="LoadAssembly(Assembly)"/> method, all the paths
        /// specified in this list will be used by the scripting engine to load external scripts.
        /// </remarks>
        public IList<string> ModulePaths
            {
            get
                {
                if (!this.Initialized)
                    {
                    this.Initialize();
                    }
                return this._engineWrapper.ModulePaths;
                }
            }

        /// <summary>
        /// Gets the script variables.
        /// </summary>
        /// <value>A collection of variables that are passed to every script.</value>
        public IList<ScriptVariable> Variables
            {
            get
                {
                return this._scriptVariables;
                }
            }

        private bool Initialized
            {
            get
                {
                lock (this._scriptLock)
                    {
                    return this._initialized;
                    }
                }
            }

        #endregion

        #region Methods

        /// <summary>
        /// Executes a snippet of Python code.
        /// </summary>
        /// <param name="script">A string containing any Python code to execute.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public virtual void QueueCustomScript(string script, params ScriptVariable[] scriptVariables)
            {
            if (string.IsNullOrEmpty(script))
                {
                throw new ArgumentNullException("script");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromString(script);
            ScriptScopeWrapper scriptScope = this.GetScope(this.CombineWithExistingVariables(scriptVariables));
            this.QueueCustomScript(scriptSource, scriptScope);
            }

        /// <summary>
        /// Executes a Python script file.
        /// </summary>
        /// <param name="file">The full path of a valid Python script file.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public virtual void QueueCustomScriptFromFile(string file, params ScriptVariable[] scriptVariables)
            {
            if (string.IsNullOrEmpty(file))
                {
                throw new ArgumentNullException("file");
                }

            if (!File.Exists(file))
                {
                throw new ArgumentException(String.Format(
                    CultureInfo.InvariantCulture,
                    Resource.TheScript_0_DoesNotExist,
                    file), "file");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromFile(file);
            ScriptScopeWrapper scriptScope = this.GetScope(this.CombineWithExistingVariables(scriptVariables));
            this.QueueCustomScript(scriptSource, scriptScope);
            }

        /// <summary>
        /// Adds a path to the script engine load path.
        /// </summary>
        /// <param name="path">A path to add to the load path.</param>
        public void AddModulePath(string path)
            {
            if (!this.Initialized)
                {
                this.Initialize();
                }

            this._engineWrapper.AddModulePath(path);
            }

        /// <summary>
        /// Adds a global variable that will be available in all scripts.
        /// </summary>
        /// <param name="variable">A <see cref="ScriptVariable"/> object that will be make available as a global variable
        /// in all scripts.</param>
        public void AddVariable(ScriptVariable variable)
            {
            if (variable == null)
                {
                throw new ArgumentNullException("variable");
                }

            if (string.IsNullOrWhiteSpace(variable.VariableName))
                {
                throw new ArgumentException("The variable name cannot be null.");
                }

            if (variable.VariableObject == null)
                {
                throw new ArgumentException("The variable object cannot be null.");
                }

            if (this._scriptVariables != null)
                {
                // If the variable name already exists, replace it with the new variable.
                if (this._scriptVariables.Any(v => v.VariableName == variable.VariableName))
                    {
                    this._scriptVariables.RemoveAll(v => v.VariableName == variable.VariableName);
                    }

                this._scriptVariables.Add(variable);
                }
            }

        /// <summary>
        /// Releases all resources used by this <see cref="DeviceScriptRunner"/> object.
        /// </summary>
        public void Dispose()
            {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            }

        /// <summary>
        /// Returns a value indicating whether the device contains the specified type of cycle script.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <returns><see langword="true"/> if the device has the specified cycle script; otherwise, <see langword="false"/>.</returns>
        public bool HasCycleScript(CycleScriptType cycleScriptType, int observer)
            {
            var scriptKey = new CycleScriptKey(cycleScriptType, observer);
            return this._cycleScripts != null && this._cycleScripts.ContainsKey(scriptKey);
            }

        /// <summary>
        /// Returns a value indicating whether the device contains the specified type of device script.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <returns><see langword="true"/> if the device has the specified device script; otherwise, <see langword="false"/>.</returns>
        public bool HasDeviceScript(DeviceScriptType deviceScriptType)
            {
            return this._deviceScripts.ContainsKey(deviceScriptType);
            }

        /// <summary>
        /// Determines whether the device has a running or queued cycle script.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <returns><see langword="true"/> if the device has a running or queued cycle script; otherwise, <see langword="false"/>.</returns>
        public bool HasRunningOrQueuedCycleScript(CycleScriptType cycleScriptType, int observer)
            {
            lock (this._scriptLock)
                {
                if (!this._inProcessCycleScripts.ContainsKey(observer))
                    {
                    return false;
                    }

                var processCycleScripts = this._inProcessCycleScripts[observer];

                if (processCycleScripts.ContainsKey(cycleScriptType))
                    {
                    return processCycleScripts[cycleScriptType] > 0;
                    }

                return false;
                }
            }

        /// <summary>
        /// Determines whether the device has a running or queued device script.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <returns><see langword="true"/> if the device has a running or queued device script; otherwise, <see langword="false"/>.</returns>
        public bool HasRunningOrQueuedDeviceScript(DeviceScriptType deviceScriptType)
            {
            lock (this._scriptLock)
                {
                return this._inProcessDeviceScripts.Contains(deviceScriptType);
                }
            }

        /// <summary>
        /// Loads global classes and methods that are available in all scripts.
        /// </summary>
        /// <param name="assemblyName">An assembly name, such as <b>d:\MyAssembly\bin\Debug\MyAssembly.dll</b>, or a
        /// strongly named assembly.</param>
        /// <remarks>
        /// The specified assembly must contain a <b>ScriptClass</b> attribute and have
        /// at least one static <b>ScriptMethod</b> attribute. The referenced assembly and its dependencies
        /// will be loaded into the script engine. Forms from the referenced assembly and any namespaces
        /// in its dependencies will then be available in all scripts and forms. Note that subsequent calls
        /// to <b>LoadAssembly</b> will not reload any previously loaded assemblies; however, you can use
        /// the <see cref="ModulePaths"/> property to specify paths to any external Python scripts.
        /// </remarks>
        public void LoadAssembly(string assemblyName)
            {
            if (!this.Initialized)
                {
                this.Initialize();
                }
            this._engineWrapper.LoadAssembly(assemblyName);
            }

        /// <summary>
        /// Loads global classes and methods that are available in all scripts.
        /// </summary>
        /// <param name="assembly">An assembly from which to draw the modules for loading..</param>
        /// <remarks>
        /// The specified assembly must contain a <b>ScriptClass</b> attribute and have
        /// at least one static <b>ScriptMethod</b> attribute. The referenced assembly and its dependencies
        /// will be loaded into the script engine. Forms from the referenced assembly and any namespaces
        /// in its dependencies will then be available in all scripts and forms. Note that subsequent calls
        /// to <b>LoadAssembly</b> will not reload any previously loaded assemblies; however, you can use
        /// the <see cref="ModulePaths"/> property to specify paths to any external Python scripts.
        /// </remarks>
        public void LoadAssembly(Assembly assembly)
            {
            if (!this.Initialized)
                {
                this.Initialize();
                }
            this._engineWrapper.LoadAssembly(assembly);
            }

        /// <summary>
        /// Loads a cycle script into memory for later execution.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <param name="script">The source of the script to be compiled.</param>
        /// <remarks>
        /// Use this method to load a cycle script if you are writing the script as a string constant.
        /// Store the constant in the first cell of a sample plate. This method instructs the engine
        /// to parse the script, replacing any existing script of the specified type on that device. To
        /// load your script from a Python script file, use the <see cref="LoadCycleScriptFromFile"/>
        /// method instead.
        /// </remarks>
        public void LoadCycleScript(CycleScriptType cycleScriptType, int observer, [Localizable(false)] string script)
            {
            if (string.IsNullOrEmpty(script))
                {
                throw new ArgumentNullException("script");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromString(script);
            var scriptKey = new CycleScriptKey(cycleScriptType, observer);

            if (this._cycleScripts.ContainsKey(scriptKey))
                {
                this._cycleScripts[scriptKey] = scriptSource.Compile();
                }
            else
                {
                this._cycleScripts.Add(scriptKey, scriptSource.Compile());
                }
            }

        /// <summary>
        /// Loads a cycle script into memory for later execution.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <param name="file">The full path of a valid Python script file containing the cycle script to compile.</param>
        /// <remarks>
        /// Use this method to load a Python cycle script from a file. This method instructs the engine
        /// to parse the script, replacing any existing script of the specified type on that device. If you
        /// prefer to write the script as a string constant, you can use the <see cref="LoadCycleScript"/>
        /// instead.
        /// </remarks>
        public void LoadCycleScriptFromFile(CycleScriptType cycleScriptType, int observer, string file)
            {
            if (string.IsNullOrEmpty(file))
                {
                throw new ArgumentNullException("file");
                }

            if (!File.Exists(file))
                {
                throw new ArgumentException(String.Format(
                    CultureInfo.InvariantCulture,
                    Resource.TheScript_0_DoesNotExist,
                    file), "file");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromFile(file);
            var scriptKey = new CycleScriptKey(cycleScriptType, observer);

            if (this._cycleScripts.ContainsKey(scriptKey))
                {
                this._cycleScripts[scriptKey] = scriptSource.Compile();
                }
            else
                {
                this._cycleScripts.Add(scriptKey, scriptSource.Compile());
                }
            }

        /// <summary>
        /// Loads a device script into memory for later execution.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <param name="script">The script to compile.</param>
        /// <remarks>
        /// Use this method to load a device script if you are writing the script as a string literal.
        /// Store the string in the first cell of a sample plate. This method instructs the engine
        /// to parse the script, replacing any existing script of the specified type on that device. To
        /// load your script from a Python script file, use the <see cref="LoadDeviceScriptFromFile"/>
        /// method instead.
        /// </remarks>
        public void LoadDeviceScript(DeviceScriptType deviceScriptType, string script)
            {
            if (string.IsNullOrEmpty(script))
                {
                throw new ArgumentNullException("script");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromString(script);

            if (this._deviceScripts.ContainsKey(deviceScriptType))
                {
                this._deviceScripts[deviceScriptType] = scriptSource.Compile();
                }
            else
                {
                this._deviceScripts.Add(deviceScriptType, scriptSource.Compile());
                }
            }

        /// <summary>
        /// Loads a device script into memory for later execution.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <param name="file">The full path of a valid Python script file containing the device script to compile.</param>
        /// <remarks>
        /// Use this method to load a device script from a file. This method instructs the engine
        /// to parse the script, replacing any existing script of the specified type on that device. To
        /// load the script as a string constant, use the <see cref="LoadDeviceScript"/> method instead.
        /// </remarks>
        public void LoadDeviceScriptFromFile(DeviceScriptType deviceScriptType, string file)
            {
            if (string.IsNullOrEmpty(file))
                {
                throw new ArgumentNullException("file");
                }

            if (!File.Exists(file))
                {
                throw new ArgumentException(String.Format(
                    CultureInfo.InvariantCulture,
                    Resource.TheScript_0_DoesNotExist,
                    file), "file");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromFile(file);

            if (this._deviceScripts.ContainsKey(deviceScriptType))
                {
                this._deviceScripts[deviceScriptType] = scriptSource.Compile();
                }
            else
                {
                this._deviceScripts.Add(deviceScriptType, scriptSource.Compile());
                }
            }

        /// <summary>
        /// Queues the specified cycle script for execution.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <remarks>
        /// This method instructs the scripting engine to queue the specified script for execution. The
        /// script is not executed until a subsequent call to the <b>Execute</b> method.
        /// </remarks>
        public void QueueCycleScript(CycleScriptType cycleScriptType, int observer, params ScriptVariable[] scriptVariables)
            {
            this.QueueScript(cycleScriptType, observer, scriptVariables);
            }

        /// <summary>
        /// Queues the specified device script for execution.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        public void QueueDeviceScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables)
            {
            this.QueueScript(deviceScriptType, scriptVariables);
            }

        /// <summary>
        /// Cancels executing scripts and suspends scripting on the device.
        /// </summary>
        /// <remarks>
        /// This method terminates executing scripts and stops the device from processing scripts.
        /// Scripts can still be queued for execution; however, they will not be executed until the device
        /// is restarted. Use this method when, for example, you are performing maintenance on the device
        /// and need to temporarily suspend scripting.
        /// </remarks>
        public void Suspend()
            {
            lock (this._scriptLock)
                {
                this._inProcessCycleScripts.Clear();
                this._inProcessDeviceScripts.Clear();
                }

            lock (this._schedulerLock)
                {
                // if the user suspends a device script while it's running, this will be non-null
                if (this._taskScheduler != null)
                    {
                    this._taskScheduler.StopScheduler();
                    this._taskScheduler.Dispose();
                    this._taskScheduler = null;
                    }
                }
            }

        /// <summary>
        /// Method called by a public Dispose() method and the Finalize() method.
        /// </summary>
        /// <param name="disposing">Indicates whether this method is being called by a public Dispose() method
        /// or the Finalize() method.</param>
        protected virtual void Dispose(bool disposing)
            {
            if (disposing)
                {
                this.Suspend();
                }
            }

        /// <summary>
        /// Raises the <see cref="CustomScriptCompleted"/> event.
        /// </summary>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="exception">The exception, if any, thrown by the script engine.</param>
        protected virtual void OnCustomScriptCompleted(DeviceScriptStatus scriptStatus, Exception exception)
            {
            if (this.CustomScriptCompleted != null)
                {
                this.CustomScriptCompleted(this, new ScriptCompletedEventArgs(scriptStatus, exception));
                }
            }

        /// <summary>
        /// Raises the <see cref="CustomScriptCompleted"/> event.
        /// </summary>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="errorCode">The error code returned by the script engine.</param>
        protected virtual void OnCustomScriptCompleted(DeviceScriptStatus scriptStatus, int errorCode)
            {
            if (this.CustomScriptCompleted != null)
                {
                this.CustomScriptCompleted(this, new ScriptCompletedEventArgs(scriptStatus, errorCode));
                }
            }

        /// <summary>
        /// Raises the <see cref="CustomScriptCompleted"/> event.
        /// </summary>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        protected virtual void OnCustomScriptCompleted(DeviceScriptStatus scriptStatus)
            {
            if (this.CustomScriptCompleted != null)
                {
                this.CustomScriptCompleted(this, new ScriptCompletedEventArgs(scriptStatus));
                }
            }

        /// <summary>
        /// Raises the <see cref="CycleScriptCompleted"/> event.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="exception">The exception, if any, thrown by the script engine.</param>
        protected virtual void OnCycleScriptCompleted(CycleScriptType cycleScriptType, int observer, DeviceScriptStatus scriptStatus, Exception exception)
            {
            if (this.CycleScriptCompleted != null)
                {
                this.CycleScriptCompleted(this, new CycleScriptCompletedEventArgs(cycleScriptType, observer, scriptStatus, exception));
                }
            }

        /// <summary>
        /// Raises the <see cref="CycleScriptCompleted"/> event.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        protected virtual void OnCycleScriptCompleted(CycleScriptType cycleScriptType, int observer, DeviceScriptStatus scriptStatus)
            {
            if (this.CycleScriptCompleted != null)
                {
                this.CycleScriptCompleted(this, new CycleScriptCompletedEventArgs(cycleScriptType, observer, scriptStatus));
                }
            }

        /// <summary>
        /// Raises the <see cref="CycleScriptCompleted"/> event.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="errorCode">The error code returned by the script engine.</param>
        protected virtual void OnCycleScriptCompleted(CycleScriptType cycleScriptType, int observer, DeviceScriptStatus scriptStatus, int errorCode)
            {
            if (this.CycleScriptCompleted != null)
                {
                this.CycleScriptCompleted(this, new CycleScriptCompletedEventArgs(cycleScriptType, observer, scriptStatus, errorCode));
                }
            }

        /// <summary>
        /// Raises the <see cref="CycleScriptStarting"/> event.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        protected virtual CycleScriptStartingEventArgs RaiseCycleScriptStarting(CycleScriptType cycleScriptType, int observer)
            {
            if (this.CycleScriptStarting != null)
                {
                var e = new CycleScriptStartingEventArgs(cycleScriptType, observer);
                this.CycleScriptStarting(this, e);
                return e;
                }
            return null;
            }

        /// <summary>
        /// Raises the DeviceScriptCompleted event.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        protected virtual void OnDeviceScriptCompleted(DeviceScriptType deviceScriptType, DeviceScriptStatus scriptStatus)
            {
            if (this.DeviceScriptCompleted != null)
                {
                this.DeviceScriptCompleted(this, new DeviceScriptCompletedEventArgs(deviceScriptType, scriptStatus));
                }
            }

        /// <summary>
        /// Raises the DeviceScriptCompleted event.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="exception">The exception, if any, thrown by the script engine.</param>
        protected virtual void OnDeviceScriptCompleted(DeviceScriptType deviceScriptType, DeviceScriptStatus scriptStatus, Exception exception)
            {
            if (this.DeviceScriptCompleted != null)
                {
                this.DeviceScriptCompleted(this, new DeviceScriptCompletedEventArgs(deviceScriptType, scriptStatus, exception));
                }
            }

        /// <summary>
        /// Raises the DeviceScriptCompleted event.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="errorCode">The error code returned by the script engine.</param>
        protected virtual void OnDeviceScriptCompleted(DeviceScriptType deviceScriptType, DeviceScriptStatus scriptStatus, int errorCode)
            {
            if (this.DeviceScriptCompleted != null)
                {
                this.DeviceScriptCompleted(this, new DeviceScriptCompletedEventArgs(deviceScriptType, scriptStatus, errorCode));
                }
            }

        /// <summary>
        /// Raises the DeviceScriptStarting event.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        protected virtual DeviceScriptStartingEventArgs RaiseDeviceScriptStarting(DeviceScriptType deviceScriptType)
            {
            if (this.DeviceScriptStarting != null)
                {
                var e = new DeviceScriptStartingEventArgs(deviceScriptType);
                this.DeviceScriptStarting(this, e);
                return e;
                }
            return null;
            }

        /// <summary>
        /// Loads a device script into memory for later execution.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        /// <param name="script">The script to compile.</param>
        protected void LoadScript(DeviceScriptType deviceScriptType, string script)
            {
            if (string.IsNullOrEmpty(script))
                {
                throw new ArgumentNullException("script");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromString(script);

            if (this._deviceScripts.ContainsKey(deviceScriptType))
                {
                this._deviceScripts[deviceScriptType] = scriptSource.Compile();
                }
            else
                {
                this._deviceScripts.Add(deviceScriptType, scriptSource.Compile());
                }
            }

        /// <summary>
        /// Loads a cycle script into memory for later execution.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <param name="script">The source of the script to compile.</param>
        protected void LoadScript(CycleScriptType cycleScriptType, int observer, string script)
            {
            if (string.IsNullOrEmpty(script))
                {
                throw new ArgumentNullException("script");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromString(script);
            var scriptKey = new CycleScriptKey(cycleScriptType, observer);

            if (this._cycleScripts.ContainsKey(scriptKey))
                {
                this._cycleScripts[scriptKey] = scriptSource.Compile();
                }
            else
                {
                this._cycleScripts.Add(scriptKey, scriptSource.Compile());
                }
            }

        /// <summary>
        /// Queues the specified string containing a snippet of Python code for execution.
        /// </summary>
        /// <param name="script">A string containing a Python script.</param>
        /// <remarks>This method instructs the scripting engine to queue the specified script for execution.The
        /// script is not executed until a subsequent call to the <b>Execute</b> method.</remarks>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected void QueueScript(string script, params ScriptVariable[] scriptVariables)
            {
            if (string.IsNullOrEmpty(script))
                {
                throw new ArgumentNullException("script");
                }

            if (!this.Initialized)
                {
                this.Initialize();
                }

            ScriptSourceWrapper scriptSource = this._engineWrapper.CreateScriptSourceFromString(script);
            ScriptScopeWrapper scriptScope = this.GetScope(this.CombineWithExistingVariables(scriptVariables));
            this.QueueCustomScript(scriptSource, scriptScope);
            }

        /// <summary>
        /// Queues the specified cycle script for execution.
        /// </summary>
        /// <param name="cycleScriptType">One of the <see cref="CycleScriptType"/> values.</param>
        /// <param name="observer">An ordinal position of a device that implements <b>IObservable&lt;int&gt;</b>.</param>
        /// <remarks>
        /// This method instructs the scripting engine to queue the specified script for execution. The
        /// script is not executed until a subsequent call to the <b>Execute</b> method.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected void QueueScript(CycleScriptType cycleScriptType, int observer, params ScriptVariable[] scriptVariables)
            {
            var scriptKey = new CycleScriptKey(cycleScriptType, observer);
            if (!this._cycleScripts.ContainsKey(scriptKey))
                {
                throw new ArgumentException(String.Format(
                    CultureInfo.InvariantCulture,
                    Resource.TheScript_0_IsNotLoaded,
                    cycleScriptType), "cycleScriptType");
                }

            lock (this._scriptLock)
                {
                if (!this._inProcessCycleScripts.ContainsKey(observer))
                    {
                    this._inProcessCycleScripts.Add(observer, new Dictionary<CycleScriptType, int>());
                    }

                var processCycleScripts = this._inProcessCycleScripts[observer];

                if (!processCycleScripts.ContainsKey(cycleScriptType))
                    {
                    processCycleScripts.Add(cycleScriptType, 1);
                    }
                else
                    {
                    processCycleScripts[cycleScriptType]++;
                    }
                }

            Action queuedTask = () =>
                {
                try
                    {
                    CycleScriptStartingEventArgs e = this.RaiseCycleScriptStarting(cycleScriptType, observer);
                    ScriptVariable[] combinedVariables = this.CombineWithExistingVariables(scriptVariables);
                    ScriptScopeWrapper scriptScope = this.GetScope(combinedVariables);
                    if (e != null && e.Cancel)
                        {
                        this.CompleteCycleScript(cycleScriptType, observer);
                        return;
                        }

                    if (this._scriptHeader != null)
                        {
                        this._scriptHeader.Execute(scriptScope);
                        }

                    // ---------------------------------------------- 
                    // the actual script execution
                    this._cycleScripts[scriptKey].Execute(scriptScope.InnerScope);

                    // notify anyone who cares
                    this.CompleteCycleScript(cycleScriptType, observer);
                    this.OnCycleScriptCompleted(cycleScriptType, observer, DeviceScriptStatus.Successful);
                    }

                catch (SystemExitException exitException)
                    {
                    object exitCode;
                    int errorCode = exitException.GetExitCode(out exitCode);

                    this.CompleteCycleScript(cycleScriptType, observer);
                    this.OnCycleScriptCompleted(
                        cycleScriptType,
                        observer,
                        DeviceScriptStatus.Aborted,
                        errorCode);
                    }

                catch (Exception ex)
                    {
                    var deviceException = new DeviceScriptException(
                        this._engineWrapper.Engine.GetService<ExceptionOperations>().FormatException(ex), ex);

                    this.CompleteCycleScript(cycleScriptType, observer);
                    this.OnCycleScriptCompleted(cycleScriptType, observer, DeviceScriptStatus.Failed, deviceException);
                    }
                    
                };

            this.QueueTask(queuedTask);
            }

        private void CompleteCycleScript(CycleScriptType cycleScriptType, int observer)
            {
            lock (this._scriptLock)
                {
                if (this._inProcessCycleScripts.ContainsKey(observer))
                    {
                    Dictionary<CycleScriptType, int> processCycleScripts = this._inProcessCycleScripts[observer];

                    if (processCycleScripts.ContainsKey(cycleScriptType))
                        {
                        if (processCycleScripts[cycleScriptType] > 0)
                            {
                            processCycleScripts[cycleScriptType]--;
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Queues the specified device script for execution.
        /// </summary>
        /// <param name="deviceScriptType">One of the <see cref="DeviceScriptType"/> values.</param>
        protected void QueueScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables)
            {
            if (!this._deviceScripts.ContainsKey(deviceScriptType))
                {
                throw new ArgumentException(
                    String.Format(
                        CultureInfo.InvariantCulture,
                        Resource.TheScript_0_IsNotLoaded,
                        deviceScriptType),
                    "deviceScriptType");
                }

            lock (this._scriptLock)
                {
                this._inProcessDeviceScripts.Add(deviceScriptType);
                }

            Action queuedTask = () =>
                {
                try
                    {
                    DeviceScriptStartingEventArgs e = this.RaiseDeviceScriptStarting(deviceScriptType);
                    ScriptVariable[] combinedVariables = this.CombineWithExistingVariables(scriptVariables);
                    ScriptScopeWrapper scriptScope = this.GetScope(combinedVariables);
                    if (e != null && e.Cancel)
                        {
                        return;
                        }

                    if (this._scriptHeader != null)
                        {
                        this._scriptHeader.Execute(scriptScope);
                        }

                    // ---------------------------------------------- 
                    // the actual script execution
                    this._deviceScripts[deviceScriptType].Execute(scriptScope.InnerScope);

                    // notify anyone who cares
                    this.OnDeviceScriptCompleted(deviceScriptType, DeviceScriptStatus.Successful);
                    }

                catch (SystemExitException exitException)
                    {
                    object exitCode;
                    int errorCode = exitException.GetExitCode(out exitCode);
                    this.OnDeviceScriptCompleted(deviceScriptType, DeviceScriptStatus.Aborted, errorCode);
                    }

                catch (Exception ex)
                    {
                    var deviceException = new DeviceScriptException(
                        this._engineWrapper.Engine.GetService<ExceptionOperations>().FormatException(ex), ex);

                    this.OnDeviceScriptCompleted(deviceScriptType, DeviceScriptStatus.Failed, deviceException);
                    }

                finally
                    {
                    lock (this._scriptLock)
                        {
                        if (this._inProcessDeviceScripts.Contains(deviceScriptType))
                            {
                            this._inProcessDeviceScripts.Remove(deviceScriptType);
                            }
                        }
                    }
                };

            this.QueueTask(queuedTask);
            }

        private ScriptVariable[] CombineWithExistingVariables(params ScriptVariable[] scriptVariables)
            {
            // Copy over the device's script variables, which have already been set
            var combinedVariables = this._scriptVariables
                                        .Where(variable =>
                                            scriptVariables == null || !scriptVariables.Any(
                                                v => v.VariableName == variable.VariableName))
                                        .ToList();

            // Add or override with the variables coming from the shared controller
            if (scriptVariables != null)
                {
                combinedVariables.AddRange(scriptVariables);
                }

            return combinedVariables.ToArray();
            }

        private ScriptScopeWrapper GetScope(params ScriptVariable[] scriptVariables)
            {
            ScriptScopeWrapper scope = this._engineWrapper.CreateScope();

            if (scriptVariables != null)
                {
                foreach (ScriptVariable variable in scriptVariables)
                    {
                    scope.SetVariable(variable.VariableName, variable.VariableObject);
                    }
                }

            return scope;
            }

        private void Initialize()
            {
            lock (this._scriptLock)
                {
                if (this._initialized)
                    {
                    return;
                    }

                this._engineWrapper = new PythonEngineWrapper();
                this._scriptHeader = this._engineWrapper.CreateHeader();
                this._initialized = true;

                Assembly assembly = Assembly.GetExecutingAssembly();
                this._engineWrapper.LoadAssembly(assembly);
                }
            }

        private void QueueCustomScript(ScriptSourceWrapper scriptSource, ScriptScopeWrapper scriptScope)
            {
            Action queuedTask = () =>
                {
                try
                    {
                    if (this._scriptHeader != null)
                        {
                        this._scriptHeader.Execute(scriptScope);
                        }

                    // ---------------------------------------------- 
                    // the actual script execution
                    scriptSource.Execute(scriptScope);

                    // notify anyone who cares
                    this.OnCustomScriptCompleted(DeviceScriptStatus.Successful);
                    }

                catch (Exception wrapped) when (wrapped.GetBaseException() is SystemExitException exitException)
                    {
                    object exitCode;
                    int errorCode = exitException.GetExitCode(out exitCode);

                    this.OnCustomScriptCompleted(DeviceScriptStatus.Aborted, errorCode);
                    }

                catch (Exception ex)
                    {
                    var deviceException = new DeviceScriptException(
                        this._engineWrapper.Engine.GetService<ExceptionOperations>().FormatException(ex), ex);

                    this.OnCustomScriptCompleted(DeviceScriptStatus.Failed, deviceException);
                    }
                };
            this.QueueTask(queuedTask);
            }

        private void QueueTask(Action task)
            {
            lock (this._schedulerLock)
                {
                if (this._taskScheduler == null)
                    {
                    this._taskScheduler = new ScriptTaskScheduler(this._schedulerName);
                    }
                }
            if (task == null)
                {
                throw new ArgumentNullException("task");
                }

            // Queue the task for execution on the task scheduler.
            System.Threading.Tasks.Task.Factory.StartNew(
                task,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                this._taskScheduler);
            }

        #endregion
        }
    }
