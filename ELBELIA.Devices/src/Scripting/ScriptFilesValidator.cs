using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.Properties;
using SELVEREN.Common.IO;

namespace ELBELIA.Devices.Scripting
{
    public class ScriptFilesValidator
    {
        private readonly List<ScriptFileInfo> _scriptFileInfos;
        public ScriptFilesValidator(List<ScriptFileInfo> defaultFileInfos)
        {
            _scriptFileInfos = defaultFileInfos;
        }

        public Tuple<bool, bool> ScriptIsDefault(string scriptPath)
        {
            if (string.IsNullOrEmpty(scriptPath)) throw new ArgumentNullException("scriptPath");
            if(!System.IO.File.Exists(scriptPath)) throw new MissingScriptException(
                string.Format(Resource.ScriptFilesValidator_ScriptIsDefault_Script_file_does_not_exist____0__, 
                scriptPath));

            return ScriptIsDefault(new ScriptFileInfo(scriptPath));
        }

        public Tuple<bool, bool> ScriptIsDefault(ScriptFileInfo scriptInfo)
        {
            if (scriptInfo == null) throw new ArgumentNullException("scriptInfo");
            // in case the list is null for some reason
            if (_scriptFileInfos == null) return new Tuple<bool, bool>(true, true);

            var defaultScripts = _scriptFileInfos;

            // find out if any default files match the hash
            var defaultScript =
                _scriptFileInfos.FirstOrDefault(
                    s => (s.HashInt == scriptInfo.HashInt));
            
            // if no default file matches the hash, we are finished
            if (defaultScript == null) return new Tuple<bool, bool>(false, false);
            
            // find the max version of the files that match the new script
            var newestDefaults =
                defaultScripts.Where(s => s.FileName == scriptInfo.FileName &&
                                          s.GrainGageType == scriptInfo.GrainGageType)
                              .OrderBy(v => string.Join(".", (v.Version ?? string.Empty).Split('.').Select(p => p.PadLeft(10, '0'))))
                              .LastOrDefault();

            if (newestDefaults != null)
            return new Tuple<bool, bool>(true, defaultScript.Version.Equals(newestDefaults.Version));
            
            // these are not really default scripts, but they represent out of the box
            // scripts that we would rather leave alone due to them coming from an unknown
            // version that existed prior to resetting the hashes in FW 2.0. This way,
            // those scripts will not be replaced, and it also lets the validator warn
            // about duplicate scripts.
            return new Tuple<bool, bool>(true, false);
        }
    }
}
