/*
 * Holds a script file's path, name, content hash and GrainGageType, taken from the directory two
 * levels above the file.
 */
using System;
using System.IO;
using SELVEREN.Common.IO;

namespace ELBELIA.Devices.Scripting
{
    public class ScriptFileInfo
    {
        public ScriptFileInfo()
        { }

        /// <summary>
        /// Passes the hash from FileIntegrity.GetFileHash to the main constructor.
        /// </summary>
        public ScriptFileInfo(string fullPath)
            : this(fullPath, FileIntegrity.GetFileHash(fullPath))
        {
        }

        public ScriptFileInfo(string fullPath, byte[] hash)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            GrainGageType = GetGgTypeFromPath(fullPath);
            Hash = hash;
        }

        public string GrainGageType { get; set; }
        public string FileName { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Reads the first eight bytes of Hash; throws if Hash is null or shorter.
        /// </summary>
        public ulong HashInt { get { return BitConverter.ToUInt64(Hash, 0); } }

        public string FullPath {get; set;}

        public byte[] Hash { get; set; }

        public string GetGgTypeFromPath(string fullPath)
        {
            // For a/Type/Scripts/x.py there are four segments, and index 4-3=1 gives Type; fewer
            // than three segments throws.
            var segments = fullPath.Split('\\', '/');
            return segments[segments.Length - 3];
        }
    }
}
