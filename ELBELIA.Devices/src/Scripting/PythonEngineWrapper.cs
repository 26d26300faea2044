using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    public class PythonEngineWrapper
    {
        private static readonly string PythonLibDir = Path.Combine("Python", "Lib");
        private readonly List<string> _modulePaths; 

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonEngineWrapper"/> class.
        /// </summary>
        public PythonEngineWrapper()
        {
            // Sets up our python engine and basic paths.
            Engine = Python.CreateEngine();
            _modulePaths = new List<string>();
            AddModulePath(Path.Combine(GetRunningDirectory(), PythonLibDir));
        }


        /// <summary>
        /// Gets my engine.
        /// </summary>
        /// <value>My engine.</value>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "engine", Justification = "This library work with other eingines and platforms.")]
        public ScriptEngine Engine { get; private set; }

        public IList<string> ModulePaths
        {
            get { return _modulePaths; }
        }

        /// <summary>
        /// Adds the module path.
        /// </summary>
        /// <param name="path">The path to use to search for python modules.</param>
        public void AddModulePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            var paths = Engine.GetSearchPaths();
            if (paths.Contains(path)) return;
            _modulePaths.Add(path);
            paths.Add(path);
            Engine.SetSearchPaths(paths);
        }

        /// <summary>
        /// Creates the scope.
        /// </summary>
        /// <returns>Returns a new scope on my engine.</returns>
        public ScriptScopeWrapper CreateScope()
        {
            var scope = ExecuteAndWrapPython(() => Engine.CreateScope());
            return new ScriptScopeWrapper(this, scope);
        }

        /// <summary>
        /// Creates the source from file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>Returns a script source from a given file.</returns>
        public ScriptSourceWrapper CreateScriptSourceFromFile(string file)
        {
            var source = ExecuteAndWrapPython(() => Engine.CreateScriptSourceFromFile(file));
            return new ScriptSourceWrapper(this, source);
        }

        /// <summary>
        /// Creates the name of the source from file.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <returns>Returns a script source from a given string.</returns>
        public ScriptSourceWrapper CreateScriptSourceFromString(string script)
        {
            var source = ExecuteAndWrapPython(() => Engine.CreateScriptSourceFromString(script));
            return new ScriptSourceWrapper(this, source);
        }

        /// <summary>
        /// Executes the and wrap python, allowing the script runner to catch python exceptions
        /// with a pretty string, allowing us to provide a decent error message in the ELBELIA.Devices logger
        /// instead of trying to have one do a python traceback module.
        /// </summary>
        /// <typeparam name="T">The generic type for the return.</typeparam>
        /// <param name="function">The function.</param>
        /// <returns>The generic type to return.</returns>
        public T ExecuteAndWrapPython<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (Exception ex)
            {
                var operations = Engine.GetService<ExceptionOperations>();
                throw new ScriptException(operations.FormatException(ex), ex);
            }
        }

        public void ExecuteAndWrapPython(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var operations = Engine.GetService<ExceptionOperations>();
                throw new ScriptException(operations.FormatException(ex), ex);
            }
        }

        /// <summary>
        /// Creates a new header.
        /// </summary>
        /// <returns></returns>
        public ScriptHeader CreateHeader()
        {
            return new ScriptHeader(this);
        }

        /// <summary>
        /// Gets the address from the pyobject.
        /// </summary>
        /// <param name="pythonObject">The python object.</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <returns>An object.</returns>
        public object GetMember(object pythonObject, string variableName)
        {
            return Engine.Operations.GetMember(pythonObject, variableName);
        }

        /// <summary>
        /// Invokes the member of a given python object.
        /// </summary>
        /// <param name="pythonObject">The python object.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Returns the return value of the call to the python object method.</returns>
        public object InvokeMember(object pythonObject, string methodName, object[] parameters)
        {
            return Engine.Operations.InvokeMember(pythonObject, methodName, parameters);
        }

        /// <summary>
        /// Loads the assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public void LoadAssembly(string assemblyName)
        {
            Engine.Runtime.LoadAssembly(Engine.Runtime.Host.PlatformAdaptationLayer.LoadAssembly(assemblyName));
        }

        /// <summary>
        /// Loads the assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public void LoadAssembly(Assembly assembly)
        {
            Engine.Runtime.LoadAssembly(assembly);
        }

        /// <summary>
        /// Loads the assembly from file.
        /// </summary>
        /// <param name="assemblyFile">The assembly file.</param>
        public void LoadAssemblyFromFile(string assemblyFile)
        {
            Engine.Runtime.LoadAssembly(Engine.Runtime.Host.PlatformAdaptationLayer.LoadAssemblyFromPath(
                assemblyFile));
        }

        /// <summary>
        /// Sets the member.
        /// </summary>
        /// <param name="pythonObject">The python object.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The value.</param>
        public void SetMember(object pythonObject, string memberName, object value)
        {
            Engine.Operations.SetMember(pythonObject, memberName, value);
        }

        /// <summary>
        /// Attempts to get a member from a python context (module, script, etc)
        /// </summary>
        /// <param name="pythonObject">The python object.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="method">The method.</param>
        /// <returns>True if a member can be found in a given python object.</returns>
        public bool TryGetMember(object pythonObject, string memberName, out object method)
        {
            return Engine.Operations.TryGetMember(pythonObject, memberName, out method);
        }

        /// <summary>
        /// Tries to get the member from the python object typed handle.
        /// </summary>
        /// <typeparam name="T">The generic member value type.</typeparam>
        /// <param name="pythonObject">The python object.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the member can be found and corrrectly typed, False otherwise.</returns>
        public bool TryGetMember<T>(object pythonObject, string memberName, out T value)
        {
            object member;
            if (!Engine.Operations.TryGetMember(pythonObject, memberName, out member) || !(member is T || member == null && default(T) == null))
            {
                value = default(T);
                return false;
            }

            value = (T)member;
            return true;
        }

        /// <summary>
        /// Gets the current running directory of the executing process.
        /// </summary>
        /// <returns>Returns the running directory for the running assembly, excluding the assembly specifically.</returns>
        private string GetRunningDirectory()
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly == null) throw new ArgumentNullException("assembly");

            var path = Path.GetDirectoryName(assembly.Location);
            if (!string.IsNullOrEmpty(path))
            {
                var dir = new Uri(path);
                return dir.LocalPath;
            }
            return string.Empty;
        }
    }
}
