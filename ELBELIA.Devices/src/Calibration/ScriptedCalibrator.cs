namespace ELBELIA.Devices.Calibration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Scripting;
    using Microsoft.Scripting.Hosting.Providers;
    using Microsoft.Scripting.Runtime;
    using Properties;
    using Scripting;

    /// <summary>
    /// Represents a calibration implemented with a python script.
    /// </summary>
    public class ScriptedCalibrator : ICalibrator
    {
        private const string CancelCalibrationMethodName = "cancel_calibration";
        private const string CompleteCalibrationMethodName = "complete_calibration";
        private const string StartCalibrationMethodName = "start_calibration";
        private const string TareOnCompletionPropertyName = "tare_on_completion";

        private readonly List<string> _baseAssemblies = new List<string>()
            {
                "ELBELIA.Devices",
                "WindowsBase",
                "IronPython.Modules"
            };

        private readonly ScriptedDevice _deviceToCalibrate;
        private readonly Dictionary<string, bool> _methodExistsMap = new Dictionary<string, bool>();
        private bool _inProgress;
        private dynamic _script;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptedCalibrator"/> class.
        /// </summary>
        /// <param name="scriptConfiguration">The configuration of the script implementing the calibration. Cannot be null.</param>
        /// <param name="calibratorName">The name of the script. May be null or empty.</param>
        /// <param name="deviceToCalibrate">The device to calibrate. Cannot be null.</param> 
        public ScriptedCalibrator(ScriptConfiguration scriptConfiguration, string calibratorName, ScriptedDevice deviceToCalibrate)
        {
            if (scriptConfiguration == null)
            {
                throw new ArgumentNullException("scriptConfiguration");
            }

            if (deviceToCalibrate == null)
            {
                throw new ArgumentNullException("deviceToCalibrate");
            }

            if (string.IsNullOrEmpty(scriptConfiguration.ClassName))
            {
                throw new ArgumentException("The script class name is empty.");
            }

            if (!File.Exists(scriptConfiguration.ScriptFilePath))
            {
                throw new ArgumentException(Resource.ScriptedCalibrator_ScriptedCalibrator_The_script_file_does_not_exist_);
            }

            ScriptConfiguration = scriptConfiguration;
            _deviceToCalibrate = deviceToCalibrate;
            Name = calibratorName;
        }

        /// <summary>
        /// Gets the script engine.
        /// </summary>
        protected PythonEngineWrapper EngineWrapper { get; private set; }

        /// <summary>
        /// Gets the configuration of the script implementing the calibration.
        /// </summary>
        public ScriptConfiguration ScriptConfiguration { get; private set; }

        /// <summary>
        /// Gets the script header.
        /// </summary>
        protected ScriptHeader ScriptHeader { get; private set; }

        /// <summary>
        /// Gets the script scope.
        /// </summary>
        protected ScriptScopeWrapper ScriptScope { get; private set; }
        
        #region ICalibrator

        /// <inheritdoc />
        public string Name { get; private set; }

        /// <inheritdoc />
        public bool TareOnCompletion
        {
            get
            {
                bool tareOnCompletion;
                if (EngineWrapper.TryGetMember(_script, TareOnCompletionPropertyName, out tareOnCompletion))
                {
                    return tareOnCompletion;
                }

                return false;
            }
        }

        #endregion

        #region ICalibrator_ScriptedCalibrator

        /// <inheritdoc />
        public bool Advanced
        {
            get
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Worker method to dispatch calls to the script to end a calibration. Note that this method is a no-op if no calibration is in progress.
        /// </summary>
        public void CancelCalibration()
        {
            if (_inProgress)
            {
                if (!TryExecuteMethod(CancelCalibrationMethodName))
                {
                    _inProgress = false;
                    throw new CalibrationException(Resource.ScriptedCalibrator_CancelCalibration_The_cancel_calibration_method_was_not_found);
                }

                _inProgress = false;
            }
        }

        /// <summary>
        /// Worker method to dispatch calls to the script to complete a calibration. Note that this method is a no-op if no calibration is in progress.
        /// </summary>
        public void CompleteCalibration()
        {
            if (_inProgress)
            {
                if (!TryExecuteMethod(CompleteCalibrationMethodName))
                {
                    _inProgress = false;
                    throw new CalibrationException(Resource.ScriptedCalibrator_CompleteCalibration_The_complete_calibration_method_was_not_found_);
                }

                _inProgress = false;
            }
        }

        /// <summary>
        /// Starts a calibration.
        /// </summary>
        /// <returns>The start state of the calibration.</returns>
        /// <exception cref="InvalidOperationException">A calibration is already running. Cannot start a new calibration.</exception>
        public CalibrationState StartCalibration()
        {
            if (_inProgress)
            {
                throw new InvalidOperationException(Resource.ScriptedCalibrator_StartCalibration_A_calibration_is_already_in_process);
            }

            try
            {
                LoadInstance();
            }
            catch (Exception e)
            {
                ScriptConfiguration.Logger.Error(e.Message, e);
                throw new CalibrationException(e.Message, e);
            }

            CalibrationState startCalibrationState;
            if (
                !TryExecuteMethod(StartCalibrationMethodName, out startCalibrationState))
            {
                throw new CalibrationException(Resource.ScriptedCalibrator_StartCalibration_The_start_calibration_method_was_not_found_);
            }

            _inProgress = true;

            return startCalibrationState;
        }

        /// <summary>
        /// Performs any clean up necessary when unloading an a the script instance. Also, clears all member variables prior to returning. Derived implementations of this 
        /// method must call the parent implementation.
        /// </summary>
        protected virtual void CleanupInstance()
        {
            ScriptScope = null;
            ScriptHeader = null;
            EngineWrapper = null;
        }

        /// <summary>
        /// Performs any additional setup of the python engine hosting script before script evaluation. Derived classes should call the base class setup in the event 
        /// default behaviour is required.
        /// </summary>
        protected virtual void ConfigureEngine()
        {
            // Load assemblies
            LoadAssemblies();

            // Set up area to look for modules
            EngineWrapper.AddModulePath(ScriptConfiguration.ScriptDirectory);
            foreach (var modulePath in ScriptConfiguration.ModulePaths)
            {
                EngineWrapper.AddModulePath(modulePath);
            }

            // Add common header lines for all devices
            ScriptHeader.Add(new[] { "from ELBELIA.Devices.DeviceProperties import *" });
            ScriptHeader.Add(new[] { "from ELBELIA.Devices.Calibration import *" });
            ScriptHeader.Add(new[] { "from ELBELIA.Devices import *" });

            // Add user header
            ScriptHeader.Add(ScriptConfiguration.Header);
        }

        /// <summary>
        /// Loads the dll and loads them into the script engine.
        /// </summary>
        private void LoadAssemblies()
        {
            var currentlyLoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            var loadedAssemblies = new List<System.Reflection.Assembly>();
            var notLoadedAssemblyNames = new List<string>();

            foreach (var assemblyName in _baseAssemblies.Union(ScriptConfiguration.Assemblies))
            {
                var loadedAssembly = currentlyLoadedAssemblies.FirstOrDefault(a => a.GetName().Name == assemblyName);

                if (loadedAssembly != null)
                {
                    loadedAssemblies.Add(loadedAssembly);
                }
                else
                {
                    notLoadedAssemblyNames.Add(assemblyName);
                }
            }
            
            foreach (var loadedAssembly in loadedAssemblies)
            {
                EngineWrapper.LoadAssembly(loadedAssembly);
            }

            foreach (string notLoadedAssembly in notLoadedAssemblyNames)
            {
                EngineWrapper.LoadAssembly(notLoadedAssembly);
            }
        }

        /// <summary>
        /// Loads the script into the engine and extracts the calibrator instance.
        /// </summary>
        protected virtual void LoadInstance()
        {
            // Setup engine and add default Imports
            EngineWrapper = new PythonEngineWrapper();
            ScriptHeader = EngineWrapper.CreateHeader();
            ConfigureEngine();

            // Prepare the scope
            ScriptScope = EngineWrapper.CreateScope();
            ScriptScope.SetVariable("calibrator_host", this);

            // Execute the script header for the calibrator
            if (ScriptHeader != null)
            {
                ScriptHeader.Execute(ScriptScope);
            }

            // Prepare the scope based on the defined device scope
            foreach (string modulePath in _deviceToCalibrate.ScriptRunner.ModulePaths)
            {
                EngineWrapper.AddModulePath(modulePath);
            }

            // Load header variables into the scope
            if (_deviceToCalibrate.ScriptRunner.Variables != null)
            {
                foreach (ScriptVariable scriptVariable in _deviceToCalibrate.ScriptRunner.Variables)
                {
                    var localRef = scriptVariable;
                    EngineWrapper.ExecuteAndWrapPython(() => ScriptScope.SetVariable(localRef.VariableName, localRef.VariableObject));
                }
            }

            // Execute Script header
            if (_deviceToCalibrate.ScriptRunner.Header != null)
            {
                EngineWrapper.ExecuteAndWrapPython(() => _deviceToCalibrate.ScriptRunner.Header.Execute(ScriptScope, EngineWrapper));
            }

            // Add the variable that is referring to this device
            EngineWrapper.ExecuteAndWrapPython(() => ScriptScope.SetVariable("device", _deviceToCalibrate));

            // Add the variable that references to the host (caller) of this script
            Scope host = HostingHelpers.GetScope(ScriptScope.InnerScope);
            EngineWrapper.Engine.Runtime.Globals.SetVariable("host", host);

            // Compile the python script main body
            EngineWrapper.ExecuteAndWrapPython(
                () => EngineWrapper.CreateScriptSourceFromFile(ScriptConfiguration.ScriptFilePath).Execute(ScriptScope));

            // Instance the python object
            _methodExistsMap.Clear();

            // get a handle for the class
            dynamic classReference = ScriptScope.GetVariable(ScriptConfiguration.ClassName);

            // Construct script instance
            _script = classReference();
        }

        /// <summary>
        /// Attempts to execute a script method with the given name and parameters.
        /// </summary>
        /// <param name="methodName">The name of the method to execute.</param>
        /// <param name="parameters">The list of parameters to pass to the method.</param>
        /// <returns>Whether the method exists.</returns>
        protected bool TryExecuteMethod(string methodName, params dynamic[] parameters)
        {
            dynamic returnValue;
            return TryExecuteMethod(methodName, out returnValue, parameters);
        }

        /// <summary>
        /// Attempts to execute a script method with the given name and parameters.
        /// </summary>
        /// <param name="methodName">The name of the method to execute.</param>
        /// <param name="returnValue">The return value of the method that was executed.</param>
        /// <param name="parameters">The list of parameters to pass to the method.</param>
        /// <returns>Whether the method exists.</returns>
        protected bool TryExecuteMethod(string methodName, out dynamic returnValue, params dynamic[] parameters)
        {
            object method;
            bool methodExists;

            if (!_methodExistsMap.ContainsKey(methodName))
            {
                methodExists = EngineWrapper.TryGetMember(_script, methodName, out method);
                _methodExistsMap.Add(methodName, methodExists);
            }
            else
            {
                methodExists = _methodExistsMap[methodName];
            }

            returnValue = methodExists ? ExecuteMethod(methodName, parameters) : null;
            return methodExists;
        }

        /// <summary>
        /// Attempts to execute a script method with the given name and parameters.
        /// </summary>
        /// <param name="methodName">The name of the method to execute.</param>
        /// <param name="returnValue">The return value of the method that was executed. Cast to type T.</param>
        /// <param name="parameters">The list of parameters to pass to the method.</param>
        /// <typeparam name="T">The return of the method is cast to this type.</typeparam>
        /// <returns>Whether the method exists.</returns>
        protected bool TryExecuteMethod<T>(string methodName, out T returnValue, params dynamic[] parameters)
        {
            object method;
            bool methodExists;

            if (!_methodExistsMap.ContainsKey(methodName))
            {
                methodExists = EngineWrapper.TryGetMember(_script, methodName, out method);
                _methodExistsMap.Add(methodName, methodExists);
            }
            else
            {
                methodExists = _methodExistsMap[methodName];
            }

            if (methodExists)
            {
                returnValue = (T)ExecuteMethod(methodName, parameters);
            }
            else
            {
                returnValue = default(T);
            }

            return methodExists;
        }

        /// <summary>
        /// Executes a method with the given name and parameters.
        /// </summary>
        /// <param name="methodName">The name of the method to execute.</param>
        /// <param name="parameters">The list of parameters to pass to the method.</param>
        /// <returns>The result of the method.</returns>
        private dynamic ExecuteMethod(string methodName, params dynamic[] parameters)
        {
            dynamic returnValue = null;
            EngineWrapper.ExecuteAndWrapPython<object>(
                        () => returnValue = EngineWrapper.InvokeMember(_script, methodName, parameters));
            return returnValue;
        }
    }
}
