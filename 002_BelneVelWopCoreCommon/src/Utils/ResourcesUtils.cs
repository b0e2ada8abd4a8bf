/*
 * Reads text resources embedded in the assembly that defines a given type, either returning the
 * text or writing it to a file. Both public helpers go through ReadResourceFile, which uses the
 * manifest resource name as given and treats null as an empty name.
 */
using System;
using System.IO;

namespace BelneVel.WopCore.Common.Utils
{
    public sealed class ResourcesUtils
    {
        public static string ReadResourceFile(Type type, string resourceName)
        {
            var assembly = type.Assembly;
            var sResourceName = resourceName ?? "";
            var fileContent = "";
            // The reader decodes with StreamReader's default encoding detection, and the using
            // blocks dispose both the reader and the stream.
            using (var str = assembly.GetManifestResourceStream(sResourceName))
                using (var srdr = new StreamReader(str))
                {
                    fileContent = srdr.ReadToEnd();
                }
            return fileContent;
        }

        public static void ExportResourceFile(Type type, string resourceName, string filePathName)
        {
            var fileText = ReadResourceFile(type, resourceName);
            // Overwrites any file that already exists at the path.
            File.WriteAllText(filePathName, fileText);
        }

        public static string GetFileText(Type type, string resourceName)
        {
            var fileText = ReadResourceFile(type, resourceName);
            return fileText;
        }
    }
}
