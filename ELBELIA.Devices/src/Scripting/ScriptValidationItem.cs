/*
 * Records one script's name, path and ScriptValidationResult, such as those ScriptHelper reports.
 * All three properties stay settable after construction.
 */
namespace ELBELIA.Devices.Scripting
{
    public  class ScriptValidationItem
    {
        public ScriptValidationItem(string scriptName, string scriptPath, ScriptValidationResult result) {
            ScriptName = scriptName;
            ScriptPath = scriptPath;
            Result = result;
        }

        public ScriptValidationResult Result { get; set; }

        public string ScriptName { get; set; }

        public string ScriptPath { get; set; }
    }
}
