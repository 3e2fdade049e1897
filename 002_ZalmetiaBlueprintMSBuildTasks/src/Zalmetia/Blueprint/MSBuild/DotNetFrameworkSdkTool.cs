using System;
using System.Globalization;
using System.IO;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild
{
    /// <summary>
    /// Provides access to tools provided by the .Net Framework SDK installation.
    /// </summary>
    /// <remarks>
    /// Headless build servers may prefer to use this class instead of having the 
    /// Blueprint dependent on a version of Visual Studio being installed.
    /// </remarks>
    public static class DotNetFrameworkSdkTool
    {
        /// <summary>
        /// The path to the directory of the IDE from the path to the Common7\Tools directory
        /// </summary>
        private const string _relativeIdeFolderPathFromCommon7ToolsFolderPath = @"..\IDE\";

        /// <summary>
        /// The folder that contains the executables
        /// </summary>
        private const string _binFolderName = "bin";

        /// <summary>
        /// Gets the path to the 'sn.exe' executable
        /// </summary>
        /// <remarks>
        /// The path to 'sn.exe' is discovered by retrieving the .Net Framework SDK installation path and then appending the 'bin\' folder and the
        /// executable name. For example 'C:\Program Files\Microsoft.NET\SDK\v2.0\Bin\sn.exe'.
        /// </remarks>
        /// <returns></returns>
        public static string GetSNDotExePath()
        {
            // The SDK lookup is pinned to the 2.0 framework SDK, whatever framework the build
            // itself targets.
            string frameworkSdkFilePath = ToolLocationHelper.GetPathToDotNetFrameworkSdk(TargetDotNetFrameworkVersion.Version20);
            string binDirectory = Path.Combine(frameworkSdkFilePath, _binFolderName);
            return Path.Combine(binDirectory, Executables.SNDotExe);
        }

        /// <summary>
        /// Gets the path to the 'mstest.exe' executable.
        /// </summary>
        /// <remarks>
        /// The path to 'mstest.exe' is discovered by using the value of the environment variable '%VS80COMNTOOLS%'. This variable only exists if
        /// Visual Studio 2005 (or 2008) has been installed. Appending the path of 'IDE\' to the 'Common7\Tools\' folder path and appending 'mstest.exe' results
        /// in a path for MSTest. For example C:\Program Files\Microsoft Visual Studio 8\Common7\IDE\mstest.exe.
        /// </remarks>
        /// <returns></returns>
        public static string GetMSTestDotExePath()
        {
            return Path.Combine(GetMSTestDirectoryPath(), Executables.MSTestDotExe);
        }

        /// <summary>
        /// Resolves the IDE folder from the Common7\Tools folder that VS80COMNTOOLS points to.
        /// </summary>
        private static string GetMSTestDirectoryPath()
        {
            // The expanded value is the Common7\Tools folder. The IDE folder is reached from it
            // through a relative step, not looked up directly.
            string ideFolderPath = Environment.ExpandEnvironmentVariables(EnvironmentVariables.VS80COMNTOOLS);
            // An unset variable is handed back unchanged, percent signs and all.
            if(string.IsNullOrEmpty(ideFolderPath) || ideFolderPath == EnvironmentVariables.VS80COMNTOOLS)
            {
                string errorMessage = string.Format(CultureInfo.CurrentCulture, 
                    "The environment variable '{0}' does not exist. Visual Studio 2005 is likely to not be installed.",
                    EnvironmentVariables.VS80COMNTOOLS);
                throw new BlueprintException(errorMessage);
            }
            // The ".." is not resolved here. For example, "C:\VS8\Common7\Tools\" gives
            // "C:\VS8\Common7\Tools\..\IDE\", and Windows collapses it when the path is used.
            return Path.Combine(ideFolderPath, _relativeIdeFolderPathFromCommon7ToolsFolderPath);
        }

        private struct EnvironmentVariables
        {
            /// <summary>
            /// The percent signs are needed for ExpandEnvironmentVariables to substitute the value.
            /// A bare name would pass through unchanged.
            /// </summary>
            public const string VS80COMNTOOLS = "%VS80COMNTOOLS%";
        }

        private struct Executables
        {
            public const string SNDotExe = "sn.exe";
            public const string MSTestDotExe = "mstest.exe";
        }
    }
}
