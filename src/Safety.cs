/*
 * The last check before Junk walks or deletes anything: a root must be a full path below a drive or
 * file-system root and, where the catalog names one, lie inside a folder of the expected name.
 */
using System;
using System.IO;
using System.Linq;

namespace Sweepwise
{
    public static class Safety
    {
        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>
        /// A relative path, a path that is not already full (such as one with ".." in it), a drive
        /// or file-system root, or a path without requireSegment among its folder names is refused.
        /// The segment is compared without case; a null segment is not checked.
        /// </summary>
        public static bool IsSafeRoot(string path, string requireSegment)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path)) return false;
                string trimmed = path.TrimEnd(Separators);
                // Either separator may stand in a full path, and GetFullPath may turn one into the other.
                if (!string.Equals(Path.GetFullPath(path).TrimEnd(Separators).Replace('/', '\\'), trimmed.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase)) return false;
                if (trimmed.Length <= Path.GetPathRoot(path).TrimEnd(Separators).Length) return false;
                return requireSegment == null
                    || trimmed.Split(Separators).Any(s => string.Equals(s, requireSegment, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }
    }
}
