using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zalmetia.Blueprint.VisualStudio
{
    /// <summary>
    /// Reads the code coverage of assemblies from the Cobertura XML file that coverlet writes
    /// (coverage.cobertura.xml), where each package is an assembly and its line-rate the share of
    /// lines covered.
    /// </summary>
    public class CodeCoverage
    {
        private const string _coverageFileName = "coverage.cobertura.xml";

        private readonly XmlDocument _coverage = new XmlDocument();

        public CodeCoverage(string coverageFilePath)
        {
            _coverage.Load(coverageFilePath);
        }

        /// <summary>
        /// Gets the path of the newest coverage file anywhere under the solution directory.
        /// </summary>
        public static string GetCoverageFilePath(string solutionDirectoryPath)
        {
            FileInfo newest = null;
            foreach (string path in Directory.GetFiles(solutionDirectoryPath, _coverageFileName, SearchOption.AllDirectories))
            {
                FileInfo file = new FileInfo(path);
                if (newest == null || file.LastWriteTimeUtc > newest.LastWriteTimeUtc)
                {
                    newest = file;
                }
            }

            if (newest == null)
            {
                string message = string.Format(CultureInfo.CurrentCulture, "No coverage file '{0}' was found under '{1}'.", _coverageFileName, solutionDirectoryPath);
                throw new BlueprintException(message);
            }
            return newest.FullName;
        }

        /// <summary>
        /// Gets the assembly's line coverage as a whole percentage, rounded down.
        /// </summary>
        public int GetCoverageForAssembly(string assemblyName)
        {
            foreach (XmlElement package in _coverage.SelectNodes("/coverage/packages/package"))
            {
                if (package.GetAttribute("name") == assemblyName)
                {
                    decimal lineRate = decimal.Parse(package.GetAttribute("line-rate"), NumberStyles.Float, CultureInfo.InvariantCulture);
                    return (int)Math.Floor(lineRate * 100);
                }
            }

            string message = string.Format(CultureInfo.CurrentCulture, "The coverage file holds no coverage for the assembly '{0}'.", assemblyName);
            throw new BlueprintException(message);
        }
    }
}
