/*
 * Creates uniquely named temporary directories and deletes directory trees on a best-effort basis.
 * Files are removed one by one, then the directory itself. Delete errors are swallowed.
 */
using System;
using System.IO;

namespace Burst.Compiler.IL.Helpers
{
    internal static class DirectoryUtil
    {
        public static string CreateTemporaryDirectory(string prefix = "burst-")
        {
            if (prefix == null)
            {
                throw new ArgumentNullException(nameof(prefix));
            }

            // Get the temporary path
            string folder = Path.Combine(Path.GetTempPath(), prefix + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void DeleteFolder(string folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            // A missing folder throws here, before either try block is reached.
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            try
            {
                Directory.Delete(folder, true);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
