/*
 * Outcomes of validating a script, from valid to invalid, missing, empty, modified or replaced
 * content.
 */
namespace ELBELIA.Devices.Scripting
{
    public enum ScriptValidationResult
    {
        Valid,
        InvalidContent,
        MissingRequiredContent,
        PreviousDefaultExists,
        ModifiedScript,
        MissingScriptFile,
        EmptyContent,
        EmptyContentReplaced
    }
}
