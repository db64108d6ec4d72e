namespace AQtime.VSI.Tests
{
    using System.IO;

    /// <summary>
    /// Path helper functions.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Combines a relative path with a base directory, resolving leading '.' and '..' parts.
        /// </summary>
        /// <param name="relativePath">The path to resolve.</param>
        /// <param name="basePath">The directory the path is relative to.</param>
        /// <returns>The resulting path.</returns>
        public static string MakeAbsolutePath(string relativePath, string basePath)
        {
            // A null or empty base leaves the path unchanged.
            if (basePath == null || basePath == "")
                return relativePath;

            // Rooted paths are returned unchanged
            if (Path.GetPathRoot(relativePath) != "")
                return relativePath;

            // Drops a trailing backslash so the last base part is not empty.
            if (basePath[basePath.Length - 1] == '\\')
                basePath = basePath.Substring(0, basePath.Length - 1);

            // Example: "..\x\f.txt" on base "C:\a\b" climbs from three base parts to two, giving
            // "C:\a\x\f.txt".
            string[] relParts = relativePath.Split(new char[] { '\\' });
            string[] baseParts = basePath.Split(new char[] { '\\' });

            // Go up in the base path for each leading '..'
            int baseLevel = baseParts.Length;
            int relLevel;
            for (relLevel = 0; relLevel < relParts.Length; relLevel++)
            {
                if (relParts[relLevel] == "..")
                {
                    do
                    {
                        baseLevel--;
                        // Climbing past the first part, or into a ".." in the base, falls back to
                        // Path.Combine. A "." part in the base does not count as a level.
                        if (baseLevel == 0 || baseParts[baseLevel] == "..")
                            return Path.Combine(basePath, relativePath);
                    }
                    while (baseParts[baseLevel] == ".");
                }
                else if (relParts[relLevel] != ".")
                    break;
            }

            // baseLevel is at least 1 here, so result holds at least one part before the final
            // backslash is cut.
            string result = null;
            for (int i = 0; i < baseLevel; i++)
                result += baseParts[i] + '\\';

            for (int i = relLevel; i < relParts.Length; i++)
                result += relParts[i] + '\\';

            // Remove final '\'
            return result.Substring(0, result.Length - 1);
        }
    }
}
