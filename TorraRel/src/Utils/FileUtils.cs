using System.IO;

namespace TorraRel.Utils
{
    internal static class FileUtils
    {
        /// <summary>
        /// True when the file cannot be opened for exclusive reading, e.g. while Excel has it open.
        /// </summary>
        public static bool IsFileLocked(string filePath)
        {
            try
            {
                using (new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
