using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Wraps a python script header, allowing the ability to trace changes to the header and
    /// compile and execute the header before execution a script.
    /// </summary>
    public class ScriptHeader : IScriptHeader
    {
        private readonly PythonEngineWrapper _engineWrapper;
        private CompiledCode _compiledHeader;
        private readonly List<string> _headerList = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptHeader"/> class.
        /// </summary>
        /// <param name="engineWrapper">The engine wrapper.</param>
        internal ScriptHeader(PythonEngineWrapper engineWrapper)
        {
            if (engineWrapper == null) throw new ArgumentNullException("engineWrapper");
            _engineWrapper = engineWrapper;
        }

        /// <summary>
        /// Gets the compiled header.
        /// </summary>
        /// <value>The compiled header.</value>
        public CompiledCode CompiledHeader
        {
            get
            {
                if (_compiledHeader == null)
                {
                    // compile and store the compiled header
                    var source = _engineWrapper.CreateScriptSourceFromString(HeaderScript);
                    _compiledHeader = source.Compile();
                }
                return _compiledHeader;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
        public bool HasChanges
        {
            get { return _compiledHeader == null; }
        }

        /// <summary>
        /// Gets the header list.
        /// </summary>
        /// <value>The header list.</value>
        public ReadOnlyCollection<string> HeaderList
        {
            get { return _headerList.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public string HeaderScript
        {
            get { return string.Join(Environment.NewLine, _headerList.ToArray()); }
        }

        /// <summary>
        /// Adds the specified lines.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Add(params string[] lines)
        {
            if (lines == null) throw new ArgumentNullException("lines");

            foreach (var line in lines)
            {
                _headerList.Add(line.TrimEnd(Environment.NewLine.ToCharArray()));
                _compiledHeader = null;
            }
        }

        /// <summary>
        /// Adds the specified header.
        /// </summary>
        /// <param name="header">The header.</param>
        public void Add(IList<string> header)
        {
            Add(header.ToArray());
        }

        /// <summary>
        /// Executes the header against the specified scope.
        /// </summary>
        /// <param name="scriptScopeWrapper">The script scope.</param>
        public void Execute(ScriptScopeWrapper scriptScopeWrapper)
        {
            Execute(scriptScopeWrapper.InnerScope);
        }

        /// <summary>
        /// Executes the header against the specified scope.
        /// </summary>
        /// <param name="scriptScope">The script scope.</param>
        public void Execute(ScriptScope scriptScope)
        {
            _engineWrapper.ExecuteAndWrapPython(() => CompiledHeader.Execute(scriptScope));
        }

        /// <summary>
        /// Executes the header against the specified scope and engine.
        /// </summary>
        /// <param name="scriptScope">The script scope.</param>
        /// <param name="engineWrapper">The engine wrapper.</param>
        public void Execute(ScriptScope scriptScope, PythonEngineWrapper engineWrapper)
        {
            engineWrapper.ExecuteAndWrapPython(() => CompiledHeader.Execute(scriptScope));
        }

        /// <summary>
        /// Executes the specified script scope.
        /// </summary>
        /// <param name="scriptScopeWrapper">The script scope.</param>
        /// <param name="engineWrapper">The engine wrapper.</param>
        public void Execute(ScriptScopeWrapper scriptScopeWrapper, PythonEngineWrapper engineWrapper)
        {
            engineWrapper.ExecuteAndWrapPython(() => CompiledHeader.Execute(scriptScopeWrapper.InnerScope));
        }
    }
}
