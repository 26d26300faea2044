/*
 * Loads script files from a working directory and keeps them usable by falling back to a defaults
 * directory. GetScript and GetScriptPath both run GetScriptFileInfo, which copies in a default
 * when a file is missing, outdated or empty. It then checks the text against regex content rules,
 * and archives a rejected file before replacing it with its default. The ScriptFilesValidator
 * decides whether a file matches a default, while ValidateScriptText applies the content rules.
 * Each outcome is reported as a ScriptValidationResult along with the path and text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.Scripting
{
    public class ScriptHelper
    {
        #region Constructors (1) 

        /// <summary>
        /// The logger is required and checked, the validator is not. The default rule set is built
        /// once and shared by every later call.
        /// </summary>
        public ScriptHelper(ScriptFilesValidator validator, IDeviceLogger logger)
        {
            _logger = logger;
            _validator = validator;
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _defaultScriptContentRequirements = new ScriptContentRequirements();
            // Rejects any script whose text mentions one of these six Helper names or
            // SerializeSettings anywhere, since the match is unanchored; for example, a line
            // calling TareHelper gives InvalidContent.
            _defaultScriptContentRequirements.AddMustNotContainItem(new ScriptContentRequirement("(FrontPanel|Module|Actuator|Analog|BDS|Tare)Helper|SerializeSettings", true));
        }

        #endregion Constructors 

        #region Private Fields (3) 

        private readonly IDeviceLogger _logger;
        private readonly ScriptFilesValidator _validator;
        private readonly ScriptContentRequirements _defaultScriptContentRequirements;
        #endregion Private Fields 

        #region Public Methods (4) 

        /// <summary>
        /// Does nothing when the default file is absent. Otherwise it creates the working directory
        /// if needed, overwrites any existing copy and clears the ReadOnly attribute so the copy
        /// can later be moved or replaced.
        /// </summary>
        public void CopyDefaultFileToCurrent(string fileName, string defaultsDirectory, string currentDirectory)
        {
            var defaultFilePath = Path.Combine(defaultsDirectory, fileName);
            if (File.Exists(defaultFilePath))
            {
                var current = Path.Combine(currentDirectory, fileName);
                if (!Directory.Exists(currentDirectory))
                {
                    Directory.CreateDirectory(currentDirectory);
                }
                File.Copy(defaultFilePath, current, true);
                if (File.Exists(current))
                {
                    var fileInfo = new FileInfo(current);
                    fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly;
                }
            }
        }

        /// <summary>
        /// Returns the script text, which is null whenever the result is MissingScriptFile,
        /// EmptyContent or EmptyContentReplaced.
        /// </summary>
        public string GetScript(string scriptName, string scriptsPath, string defaultsPath, bool allowMissing, out ScriptValidationResult validationResult, ScriptContentRequirements requirements = null)
        {
            var info = GetScriptFileInfo(scriptName, scriptsPath, defaultsPath, allowMissing, requirements);
            validationResult = info.Item3;
            return info.Item2;
        }

        /// <summary>
        /// Returns the combined scripts path even when no file exists there.
        /// </summary>
        public string GetScriptPath(string scriptName, string scriptsPath, string defaultsPath, bool allowMissing, out ScriptValidationResult validationResult, ScriptContentRequirements requirements = null)
        {
            var info = GetScriptFileInfo(scriptName, scriptsPath, defaultsPath, allowMissing, requirements);
            validationResult = info.Item3;
            return info.Item1;
        }

        /// <summary>
        /// Maps the validator's pair of flags: both true gives Valid, first true and second false
        /// gives PreviousDefaultExists, and a false first flag gives ModifiedScript whatever the
        /// second is.
        /// </summary>
        public ScriptValidationResult ValidateScriptFile(string scriptPath)
        {
            Tuple<bool, bool> result = _validator.ScriptIsDefault(scriptPath);
            if (result.Item1 && result.Item2)
            {
                return ScriptValidationResult.Valid;
            }

            if (result.Item1 && !result.Item2)
            {
                return ScriptValidationResult.PreviousDefaultExists;
            }

            return ScriptValidationResult.ModifiedScript;
        }

        /// <summary>
        /// Checks every must-not rule before any must-contain rule, so a script that breaks both
        /// reports InvalidContent. The requirements argument must not be null, and a null or empty
        /// pattern is skipped.
        /// </summary>
        public ScriptValidationResult ValidateScriptText(string script, ScriptContentRequirements requirements)
        {
            foreach (
                
                    ScriptContentRequirement scriptContentRequirement in
                        requirements.MustNotContain)
            {
                if (!string.IsNullOrEmpty(scriptContentRequirement.Regex) &&
                    new Regex(scriptContentRequirement.Regex, RegexOptions.Compiled).Match(script).Success)
                {
                    return ScriptValidationResult.InvalidContent;
                }
            }

            foreach (ScriptContentRequirement scriptContentRequirement in
                requirements.MustContain)
            {
                // A required pattern that doesn't match fails only when AllowMissing is false;
                // with AllowMissing true the rule never fails.
                if (!string.IsNullOrEmpty(scriptContentRequirement.Regex) &&
                    !new Regex(scriptContentRequirement.Regex, RegexOptions.Compiled).Match(script).Success &&
                    !scriptContentRequirement.AllowMissing)
                {
                    return ScriptValidationResult.MissingRequiredContent;
                }
            }


            return ScriptValidationResult.Valid;
        }

        #endregion Public Methods 

        #region Private Methods (1) 

        /// <summary>
        /// Returns path, text and result as Item1 to Item3. The steps run in order, and an early
        /// return or an exception stops the rest.
        /// </summary>
        private Tuple<string, string, ScriptValidationResult> GetScriptFileInfo(string scriptName, string scriptsPath, string defaultsPath, bool allowMissing, ScriptContentRequirements requirements = null)
        {
            var path = Path.Combine(scriptsPath, scriptName);
            // A required file that is absent is restored from defaults first, so the next check
            // fails only when no default exists either.
            if (!File.Exists(path) && !allowMissing)
            {
                _logger.WarnFormatted(CultureInfo.InvariantCulture, "The script file {0} did not exist, copied in default.", path);
                CopyDefaultFileToCurrent(scriptName, defaultsPath, scriptsPath);
            }
            if (!File.Exists(path))
            {
                if (!allowMissing)
                {
                    _logger.ErrorFormatted(CultureInfo.InvariantCulture, Resource.HM800SetupHelper_GetScript_The_script_file__0__was_not_found_, path);
                    throw new MissingScriptException(string.Format(CultureInfo.InvariantCulture, Resource.HM800SetupHelper_GetScript_The_script_file__0__was_not_found_, path));
                }
                
                _logger.InfoFormatted("Could not find script at path {0}", path);
                // An optional missing file is reported without copying in a default.
                return new Tuple<string, string, ScriptValidationResult>(path, null, ScriptValidationResult.MissingScriptFile);
            }
            ScriptValidationResult validationResult;
            try
            {
                validationResult = ValidateScriptFile(path);
            }
            catch (Exception e)
            {
                // A validator failure is logged and treated as Valid, so loading continues with
                // the file as it is.
                _logger.Warn("Validation failed on script " + path + ". " + e.Message);
                validationResult = ScriptValidationResult.Valid;
            }
            if (validationResult == ScriptValidationResult.PreviousDefaultExists)
            {
                // An outdated default is overwritten before reading, so the text read below is the
                // new default.
                _logger.InfoFormatted("Auto update previous default script {0}", path);
                CopyDefaultFileToCurrent(scriptName, defaultsPath, scriptsPath);
            }
            var script = File.ReadAllText(path);
            //A script without any # character is treated as empty.
            if (string.IsNullOrEmpty(script) || !script.Contains("#"))
            {

                // When the file is required, the default replaces the empty file on disk, but the
                // caller still gets null text on this call.
                if (!allowMissing)
                {
                    CopyDefaultFileToCurrent(scriptName, defaultsPath, scriptsPath);
                    _logger.InfoFormatted(CultureInfo.InvariantCulture, "The script file {0} was empty and replaced with default.", path);
                    return new Tuple<string, string, ScriptValidationResult>(path, null, ScriptValidationResult.EmptyContentReplaced);                   
                }
                _logger.InfoFormatted(CultureInfo.InvariantCulture, "The script file {0} was empty.", path);
                return new Tuple<string, string, ScriptValidationResult>(path, null, ScriptValidationResult.EmptyContent);
            }
            //Validate content
            if (requirements != null)
            {
                // The defaults are appended to the caller's own object, so reusing one
                // requirements instance adds the default rules again on every call.
                requirements.AddMustContainItems(_defaultScriptContentRequirements.MustContain);
                requirements.AddMustNotContainItems(_defaultScriptContentRequirements.MustNotContain);
            }
            else
            {
                requirements = _defaultScriptContentRequirements;
            }

            validationResult = ValidateScriptText(script, requirements);
            if (validationResult == ScriptValidationResult.InvalidContent)
            {

                // Rejected files go to Old/<minute stamp>/scriptName, for example a folder ending
                // in -14-05 for a run at 14:05, so files rejected in the same minute share a
                // folder. The text returned is the rejected original, not the default.
                var archiveFolder = Path.Combine(scriptsPath, "Old", DateTime.Now.ToString("yyyy-MM-dd-HH-mm", CultureInfo.InvariantCulture));
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }
                var archivedLocation = Path.Combine(archiveFolder, scriptName);
                File.Move(path, archivedLocation);
                _logger.InfoFormatted(CultureInfo.InvariantCulture, "{0} script archived due to invalid content and replaced with default.", scriptName);
                CopyDefaultFileToCurrent(scriptName, defaultsPath, scriptsPath);
                return new Tuple<string, string, ScriptValidationResult>(path, script, validationResult);
            }
            if (validationResult == ScriptValidationResult.MissingRequiredContent)
            {
                // Same archiving as above, but under an archived folder instead of Old.
                var archiveFolder = Path.Combine(scriptsPath, "archived", DateTime.Now.ToString("yyyy-MM-dd-HH-mm", CultureInfo.InvariantCulture));
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }
                var archivedLocation = Path.Combine(archiveFolder, scriptName);
                File.Move(path, archivedLocation);
                _logger.InfoFormatted(CultureInfo.InvariantCulture, "{0} script archived due to missing required content; replaced with default.", scriptName);
                CopyDefaultFileToCurrent(scriptName, defaultsPath, scriptsPath);
                return new Tuple<string, string, ScriptValidationResult>(path, script, validationResult);
            }
            // Text that passes is returned with Valid. This existence check repeats the earlier
            // rule that a required file must be present.
            if (!File.Exists(path) && !allowMissing)
            {
                _logger.ErrorFormatted(CultureInfo.InvariantCulture, "The script file {0} was not found.", path);
                throw new MissingScriptException(string.Format(CultureInfo.InvariantCulture, Resource.HM800SetupHelper_GetScript_The_script_file__0__was_not_found_, path));
            }
            return new Tuple<string, string, ScriptValidationResult>(path, script, ScriptValidationResult.Valid);
        }       
        #endregion Private Methods 
    }
}
