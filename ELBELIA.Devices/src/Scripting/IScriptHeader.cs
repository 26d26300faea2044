/*
 * Contract for a shared script header. Lines are added as text and exposed both as a list and as a
 * single script with a compiled form. The header runs into a plain or wrapped scope, with an
 * optional engine wrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Localizable(false) marks the interface's strings as not meant for translation.
    /// </summary>
    [Localizable(false)]
    public interface IScriptHeader
    {
        CompiledCode CompiledHeader { get; }

        bool HasChanges { get; }

        System.Collections.ObjectModel.ReadOnlyCollection<string> HeaderList { get; }
        String HeaderScript { get; }

        void Add(params String[] lines);
        void Add(IList<String> header);

        void Execute(ScriptScopeWrapper scriptScopeWrapper);

        void Execute(ScriptScope scriptScope);


        void Execute(ScriptScope scriptScope, PythonEngineWrapper engineWrapper);

        void Execute(ScriptScopeWrapper scriptScopeWrapper, PythonEngineWrapper engineWrapper);
    }
}
