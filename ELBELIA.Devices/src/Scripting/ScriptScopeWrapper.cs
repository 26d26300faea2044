using System;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    public class ScriptScopeWrapper
    {
        private readonly PythonEngineWrapper _engineWraper;
        private readonly ScriptScope _scope;

        internal ScriptScopeWrapper(PythonEngineWrapper engineWraper, ScriptScope scope)
        {
            _engineWraper = engineWraper;
            _scope = scope;
        }

        public ScriptScope InnerScope
        {
            get { return _scope; }
        }

        /// <summary>
        /// Gets an object from the scope
        /// </summary>
        /// <param name="name">Name of the object to retrieve</param>
        /// <returns>Object retrieved from the scope</returns>
        public object GetVariable(string name)
        {
            return _engineWraper.ExecuteAndWrapPython(() => _scope.GetVariable(name));
        }

        /// <summary>
        /// Gets a typed object from the scope
        /// </summary>
        /// <typeparam name="T">Type of the object to retrieve</typeparam>
        /// <param name="name">Name of the object to retrieve</param>
        /// <returns>Object of type T retrieved from the scope</returns>
        /// <exception cref="System.InvalidCastException">Cannot cast to T, the object does not have the specified type</exception>
        public T GetVariable<T>(string name)
        {
            return _engineWraper.ExecuteAndWrapPython(() => _scope.GetVariable<T>(name));
        }

        /// <summary>
        /// Sets a variable in the scope
        /// </summary>
        /// <param name="variableName">Name of the variable to set</param>
        /// <param name="value">Value to set</param>
        public void SetVariable(string variableName, object value)
        {
            _engineWraper.ExecuteAndWrapPython(() => _scope.SetVariable(variableName, value));
        }
        
        /// <summary>
        /// Gets a Script Instance from the scope
        /// </summary>
        /// <param name="className">Class name to retrieve</param>
        /// <param name="instance">The instance object that has been retrieved</param>
        /// <returns>True if the instance was found</returns>
        public bool TryGetClassInstance(string className, out dynamic instance)
        {
            dynamic objClass;                        
            if (_scope.TryGetVariable(className, out objClass))
            {
                // Here we turn a dynamic class into a dynamic instance so that we can invoke methods with them
                // eg. scopeMyClass instanceWrapper = new scopeMyClass();
                instance = objClass();
                return true;
            }

            instance = null;
            return false;
        }

        /// <summary>
        /// Gets a method from the scope
        /// Use this if you are interested in calling a specific method and the scope contains a single class
        /// which implements this method.
        /// </summary>
        /// <typeparam name="T">Method object type</typeparam>
        /// <param name="methodName">Name of the method</param>
        /// <param name="value">Method object</param>
        /// <returns>True if the object was found in the scope</returns>
        public bool TryGetMethod<T>(string methodName, out T value)
        {
            try
            {
                value = _scope.GetVariable<T>(methodName);
                return true;
            }
            catch (Exception)
            {
                value = default(T);
            }
            return false;
        }
    }
}
