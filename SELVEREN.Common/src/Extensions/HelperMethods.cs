/*
 * Small checks shared by the device libraries.
 */
using System.IO;

namespace SELVEREN.Common.Extensions
{
    public static class HelperMethods
    {
        public static bool ContainsInvalidFileNameCharacters(string fileName)
        {
            return fileName != null && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }
    }
}
