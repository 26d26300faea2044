/*
 * Hashes a file's contents, so that a changed file can be told from the one it was copied from.
 */
using System.IO;
using System.Security.Cryptography;
using SELVEREN.Common.Properties;

namespace SELVEREN.Common.IO
{
    public static class FileIntegrity
    {
        public static byte[] GetFileHash(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(Resource.FileIntegrity_GetDirectoryHash_The_file_doesn_t_exist_, path);

            using (var stream = File.OpenRead(path))
                return SHA256.HashData(stream);
        }
    }
}
