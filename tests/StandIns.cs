/*
 * Finds a DLL built from the solution's stubs folder by walking up from the test output directory
 * to the folder holding ELBELIA.sln.
 */
using System;
using System.IO;

namespace Tests
{
    internal static class StandIns
    {
        /// <summary>Path of stubs/<paramref name="name"/>/bin/&lt;configuration&gt;/net10.0/<paramref name="name"/>.dll, which the solution build makes.</summary>
        public static string DllPath(string name)
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)); // tests/bin/<configuration>/<framework>
            var root = output;
            // Climbs one parent at a time and throws once the filesystem root is passed.
            while (!File.Exists(Path.Combine(root.FullName, "ELBELIA.sln")))
            {
                root = root.Parent ?? throw new InvalidOperationException("ELBELIA.sln not found above " + output.FullName);
            }
            // output.Parent.Name is the configuration folder, so a Debug test run picks the Debug
            // build.
            var path = Path.Combine(root.FullName, "stubs", name, "bin", output.Parent.Name, "net10.0", name + ".dll");
            return File.Exists(path) ? path : throw new FileNotFoundException($"Build ELBELIA.sln first: the {name} stand-in is missing.", path);
        }
    }
}
