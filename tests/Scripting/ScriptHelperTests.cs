/*
 * Exercises ScriptHelper.GetScript and ValidateScriptFile against a temporary device folder with a
 * Scripts directory and a Defaults directory. The constructor writes three default scripts and
 * records each as version "2" in the list given to ScriptFilesValidator. Each test then puts
 * copies, edits or older defaults into Scripts before asking the helper for them. The tests check
 * the text returned, the validation result reported, and what the helper leaves on disk: a
 * restored missing file, a replaced older default, or a forbidden edit archived under Old. Dispose
 * removes the whole temporary tree.
 */
using System.Collections.Generic;
using System.IO;
using ELBELIA.Devices;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace Tests.Scripting
{
    public class ScriptHelperTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own root and no files
        /// are shared.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;
        private readonly string _scripts, _defaults;
        /// <summary>
        /// The second test appends a version "1" entry to this list after the helper has been
        /// built.
        /// </summary>
        private readonly List<ScriptFileInfo> _defaultInfos = new List<ScriptFileInfo>();
        private readonly ScriptHelper _helper;

        public ScriptHelperTests()
        {
            _scripts = Directory.CreateDirectory(Path.Combine(_root, "HM800", "Scripts")).FullName;
            _defaults = Directory.CreateDirectory(Path.Combine(_root, "HM800", "Defaults")).FullName;
            foreach (var name in new[] { "plot.py", "strip.py", "flush.py" })
            {
                // Each default starts with a header line naming the file and version, followed by
                // one assignment, and the tests compare returned text to these exact strings.
                File.WriteAllText(Path.Combine(_defaults, name), "# " + name + " v2\ndevice.Reading = 1\n");
                _defaultInfos.Add(new ScriptFileInfo(Path.Combine(_defaults, name)) { Version = "2" });
            }
            _helper = new ScriptHelper(new ScriptFilesValidator(_defaultInfos), new DeviceDebugLogger());
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The last argument is false here: with false, a script missing from both folders throws
        /// MissingScriptException, while true returns null and reports MissingScriptFile.
        /// </summary>
        private string Get(string name, out ScriptValidationResult result) => _helper.GetScript(name, _scripts, _defaults, false, out result);

        [Fact]
        public void DefaultScriptIsValidEditedOneIsKeptAsModifiedAndMissingOneIsRestored()
        {
            // plot.py is an exact copy of its default, strip.py is edited, and flush.py is left
            // absent from Scripts.
            File.Copy(Path.Combine(_defaults, "plot.py"), Path.Combine(_scripts, "plot.py"));
            File.WriteAllText(Path.Combine(_scripts, "strip.py"), "# edited\ndevice.Reading = 2\n");

            Assert.Equal("# plot.py v2\ndevice.Reading = 1\n", Get("plot.py", out var plot));
            Assert.Equal(ScriptValidationResult.Valid, plot);
            Assert.Equal("# edited\ndevice.Reading = 2\n", Get("strip.py", out _));
            // The result from Get is discarded here; direct validation reports ModifiedScript, and
            // the edited text is still returned unchanged.
            Assert.Equal(ScriptValidationResult.ModifiedScript, _helper.ValidateScriptFile(Path.Combine(_scripts, "strip.py")));
            Assert.Equal("# flush.py v2\ndevice.Reading = 1\n", Get("flush.py", out var flush));
            Assert.Equal(ScriptValidationResult.Valid, flush);
            // A missing script is not only served from Defaults but also written into Scripts.
            Assert.True(File.Exists(Path.Combine(_scripts, "flush.py")));
        }

        [Fact]
        public void PreviousDefaultIsUpdatedForbiddenContentIsArchivedAndMissingDefaultThrows()
        {
            // Folder "1" beside Defaults holds an older plot.py registered as version "1", so a
            // Scripts copy that matches it counts as a previous default.
            var old = Directory.CreateDirectory(Path.Combine(_root, "HM800", "1")).FullName;
            File.WriteAllText(Path.Combine(old, "plot.py"), "# plot.py v1\n");
            _defaultInfos.Add(new ScriptFileInfo(Path.Combine(old, "plot.py")) { Version = "1" });
            File.Copy(Path.Combine(old, "plot.py"), Path.Combine(_scripts, "plot.py"));
            // This content calls TareHelper.tare(), which the helper classes as InvalidContent.
            File.WriteAllText(Path.Combine(_scripts, "strip.py"), "# mine\nTareHelper.tare()\n");

            Assert.Equal(ScriptValidationResult.PreviousDefaultExists, _helper.ValidateScriptFile(Path.Combine(_scripts, "plot.py")));
            Assert.Equal("# plot.py v2\ndevice.Reading = 1\n", Get("plot.py", out var plot));
            Assert.Equal(ScriptValidationResult.Valid, plot);

            Assert.Equal("# mine\nTareHelper.tare()\n", Get("strip.py", out var strip));
            Assert.Equal(ScriptValidationResult.InvalidContent, strip);
            // With InvalidContent the caller still gets the user's text, but the file on disk is
            // replaced by the default and the original is moved into a subfolder of Old, hence the
            // recursive search.
            Assert.Equal("# strip.py v2\ndevice.Reading = 1\n", File.ReadAllText(Path.Combine(_scripts, "strip.py")));
            var archived = Assert.Single(Directory.GetFiles(Path.Combine(_scripts, "Old"), "strip.py", SearchOption.AllDirectories));
            Assert.Equal("# mine\nTareHelper.tare()\n", File.ReadAllText(archived));

            // countdown.py exists in neither Scripts nor Defaults.
            Assert.Throws<MissingScriptException>(() => Get("countdown.py", out _));
            Assert.Null(_helper.GetScript("countdown.py", _scripts, _defaults, true, out var missing));
            Assert.Equal(ScriptValidationResult.MissingScriptFile, missing);
        }
    }
}
