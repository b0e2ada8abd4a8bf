/*
 * Compares and splits file-system paths as plain strings, without touching the disk. Both helpers
 * first turn every slash into the platform separator and trim leading and trailing separators.
 * They then compare prefixes with invariant-culture, case-insensitive rules.
 */
using System;

namespace BelneVel.WopCore.Common.Utils
{
    public static class PathExtensions
    {
        public static bool IsChildOf(string parentPath, string childPath)
        {
            var normalizedChildPath = NormalizePath(childPath);
            var normalizedParentPath = NormalizePath(parentPath);
            // The separator check below matters: otherwise "Programs" would be recognized as a child path of "Program".
            if (normalizedChildPath.StartsWith(normalizedParentPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // With \ as the separator, parent C:\Data and child C:/Data/Sub/ leave the postfix
                // \Sub, which is accepted. An empty postfix means the two paths are equal and
                // counts as a child.
                var postfix = normalizedChildPath.Substring(normalizedParentPath.Length);
                if (string.IsNullOrEmpty(postfix))
                {
                    return true;
                }
                if (postfix.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Because of the trimming, a rooted path loses its leading separator, so /a and a
        /// normalize to the same string.
        /// </summary>
        private static string NormalizePath(string path)
        {
            path = path.Replace('/', System.IO.Path.DirectorySeparatorChar);
            path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            path = path.Trim(System.IO.Path.DirectorySeparatorChar);
            return path;
        }

        public static string GetRelativePath(this string rootPath, string childPath)
        {
            if (!IsChildOf(rootPath, childPath))
            {
                throw new ArgumentException("Child path has to be in root path.");
            }
            // Cuts the length of the normalized root from the normalized child, then normalizes
            // again to drop the leading separator. For example, root C:\Data and child
            // C:\Data\Sub\x.txt give Sub\x.txt, and equal paths give an empty string.
            return NormalizePath(NormalizePath(childPath).Substring(NormalizePath(rootPath).Length));
        }
    }
}
