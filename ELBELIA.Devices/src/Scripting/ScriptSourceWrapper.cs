using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    public class ScriptSourceWrapper
    {
        private readonly PythonEngineWrapper _engineWrapper;
        private readonly ScriptSource _scriptSource;

        internal ScriptSourceWrapper(PythonEngineWrapper engineWrapper, ScriptSource scriptSource)
        {
            _engineWrapper = engineWrapper;
            _scriptSource = scriptSource;
        }

        /// <summary>
        /// Parses the script source code and emits the optimized IL.
        /// </summary>
        public CompiledCode Compile()
        {
            return _engineWrapper.ExecuteAndWrapPython(() => _scriptSource.Compile());
        }

        /// <summary>
        /// Parses the script source code applying given compiler options and emits the optimized IL.
        /// </summary>
        public CompiledCode Compile(CompilerOptions compilerOptions)
        {
            return _engineWrapper.ExecuteAndWrapPython(() => _scriptSource.Compile(compilerOptions));
        }

        /// <summary>
        /// Parses the script source code applying given compiler options and emits the optimized IL.
        /// The error listener gets notified of any errors detected while parsing the code.
        /// </summary>
        public CompiledCode Compile(CompilerOptions compilerOptions, ErrorListener errorListener)
        {
            return _engineWrapper.ExecuteAndWrapPython(() => _scriptSource.Compile(compilerOptions, errorListener));
        }

        /// <summary>
        /// Parses the script source code and emits the optimized IL.
        /// The error listener gets notified of any errors detected while parsing the code.
        /// </summary>
        public CompiledCode Compile(ErrorListener errorListener)
        {
            return _engineWrapper.ExecuteAndWrapPython(() => _scriptSource.Compile(errorListener));
        }

        /// <summary>
        /// Executes the string source code in the specified scope.
        /// Warning: Do not leave this without implementing a timeout and perform some logic whilst waiting for it
        /// its blocking to avoid freezing.
        /// </summary>
        /// <param name="scriptScope"></param>
        public void Execute(ScriptScopeWrapper scriptScope)
        {
            Execute(scriptScope.InnerScope);
        }

        /// <summary>
        /// Executes and return the truth value converted to T.
        /// Warning: Do not leave this without implementing a timeout and perform some logic whilst waiting for it
        /// its blocking to avoid freezing.
        /// </summary>
        public T Execute<T>(ScriptScopeWrapper scriptScope)
        {
            return Execute<T>(scriptScope.InnerScope);
        }

        private void Execute(ScriptScope scriptScope)
        {
            _engineWrapper.ExecuteAndWrapPython(() =>_scriptSource.Execute(scriptScope));
        }

        /// <summary>
        /// Executes and return the truth value converted to T.
        /// Warning: Do not leave this without implementing a timeout and perform some logic whilst waiting for it
        /// its blocking to avoid freezing.
        /// </summary>
        private T Execute<T>(ScriptScope scriptScope)
        {
            return _engineWrapper.ExecuteAndWrapPython(() => _scriptSource.Execute<T>(scriptScope));
        }
    }
}
