/*
 * Copies an embedded resource out of a named assembly into a file, either byte for byte or as
 * text. Both public methods share GetResourceStream, which first looks for the assembly among
 * those already loaded, matching by simple name, and only then calls Assembly.Load. It throws
 * BlueprintException when the resource name is not in that assembly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Zalmetia.Blueprint
{
    /// <summary>
    /// Writes the embedded resources of an assembly to files.
    /// </summary>
    public static class Resource
    {
        public static void GetBinaryFileAndWriteToPath(string assemblyName, string resourceName, string path)
        {
            using (Stream resource = GetResourceStream(assemblyName, resourceName))
            using (FileStream file = File.Create(path))
            {
                // Copies the raw bytes, so binary resources arrive unchanged; File.Create empties
                // any file already at path.
                resource.CopyTo(file);
            }
        }

        public static void GetFileAndWriteToPath(string assemblyName, string resourceName, string path)
        {
            // The reader decodes the text as UTF-8 unless a byte order mark says otherwise, and
            // disposing it also closes the resource stream.
            using (StreamReader reader = new StreamReader(GetResourceStream(assemblyName, resourceName)))
            {
                File.WriteAllText(path, reader.ReadToEnd());
            }
        }

        private static Stream GetResourceStream(string assemblyName, string resourceName)
        {
            // An assembly loaded from a file path, as MSBuild loads tasks, is not found by
            // Assembly.Load, so the loaded ones are asked first.
            Assembly assembly = null;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Matches on the simple name only, so the first loaded assembly with that name
                // wins, whatever its version.
                if (loaded.GetName().Name == assemblyName)
                {
                    assembly = loaded;
                    break;
                }
            }
            if (assembly == null)
            {
                assembly = Assembly.Load(assemblyName);
            }

            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                string message = string.Format(CultureInfo.CurrentCulture, "The resource '{0}' could not be found in the assembly '{1}'.", resourceName, assemblyName);
                throw new BlueprintException(message);
            }
            return stream;
        }
    }
}
