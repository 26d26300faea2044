/*
 * Gives the folder the assembly was loaded from as a local path, or an empty string when CodeBase
 * yields no directory.
 */
using System.IO;

namespace System.Reflection
{
    public static class AssemblyExtensions
    {
        public static string RunningDirectory(this Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            // CodeBase is a URI string, so the directory part is turned back into a file-system
            // path through Uri.LocalPath.
            var path = Path.GetDirectoryName(assembly.CodeBase);

            if (!string.IsNullOrEmpty(path))
            {
                var uri = new Uri(path);
                return uri.LocalPath;
            }

            return string.Empty;
        }
    }
}
