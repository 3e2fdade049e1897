using System;
using System.Reflection;

namespace Zalmetia.Blueprint.IO
{
    public static class FileSystem
    {
        /// <summary>
        /// True only when the file at path is a .NET assembly.
        /// </summary>
        public static bool IsAssembly(string path)
        {
            try
            {
                AssemblyName.GetAssemblyName(path);
                return true;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }
    }
}
