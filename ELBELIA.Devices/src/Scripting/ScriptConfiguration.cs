using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Configuration class for setting up a python engine for use in a scripted device.
    /// (This is old, and may not be very useful at all, is a dependency of the controller and host process
    /// but may be subst for something else eventually)
    /// </summary>
    public class ScriptConfiguration
    {
        private readonly List<string> _assemblies;
        private readonly List<string> _header;
        private readonly List<string> _modulePaths;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptConfiguration" /> class.
        /// </summary>
        /// <param name="scriptFilePath">The script file path.</param>
        /// <param name="logger">The Automation Logger</param>
        public ScriptConfiguration(string scriptFilePath, IDeviceLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            // Store the paths my module are or will be located.

            if (string.IsNullOrEmpty(scriptFilePath))
                throw new ArgumentNullException("scriptFilePath");

            ScriptFilePath = scriptFilePath;
            ScriptDirectory = Path.GetDirectoryName(scriptFilePath);
            _modulePaths =  new List<string>();
            _assemblies = new List<string>();
            _header = new List<string>();
            Logger = logger;
        }

        /// <summary>
        /// Gets the assembly requirements.
        /// </summary>
        /// <value>The assembly requirements.</value>
        public IList<string> Assemblies
        {
            get { return new List<string>(_assemblies); }
        }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public string ClassName { get; set; }

        /// <summary>
        /// Gets the header list. 
        /// </summary>
        /// <value>The header items.</value>
        public IList<string> Header
        {
            get { return new List<string>(_header); }
        }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        public IDeviceLogger Logger { get; private set; }

        public IList<string> ModulePaths
        {
            get { return new List<string>(_modulePaths); }
        }

        /// <summary>
        /// Gets the device directory.
        /// </summary>
        /// <value>The device directory.</value>
        public string ScriptDirectory { get; private set; }

        /// <summary>
        /// Adds the python script file name.
        /// </summary>
        /// <value>The python script file name.</value>
        public string ScriptFilePath { get; private set; }

        /// <summary>
        /// Adds the python client type dependency.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void AddAssemblyRequirement(string assembly)
        {
            if (string.IsNullOrEmpty(assembly))
                throw new ArgumentNullException("assembly");

            if (!_assemblies.Contains(assembly))
                _assemblies.Add(assembly);
        }

        /// <summary>
        /// Adds the header item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        [Localizable(false)]
        public void AddHeaderItem(string item)
        {
            if (string.IsNullOrEmpty(item))
                throw new ArgumentNullException("item");

            if (!_header.Contains(item))
                _header.Add(item);
        }

        /// <summary>
        /// Adds the module path requirement.
        /// </summary>
        /// <param name="path">The source path to include.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void AddModulePathRequirement(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            if (!_modulePaths.Contains(path))
                _modulePaths.Add(path);
        }
    }
}
