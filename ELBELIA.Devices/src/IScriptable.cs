/*
 * Exposes a Python engine wrapper and a script header.
 */
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices
{
    public interface IScriptable
    {
        PythonEngineWrapper EngineWrapper { get; }
        ScriptHeader ScriptHeader { get; }
    }
}
