using System;

using System.Globalization;
using Zalmetia.Blueprint.VisualStudio;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;


namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    /// <summary>
    /// Checks Code Coverage for MSBuild
    /// </summary>
    public class CodeCoverageChecker : Task
    {
        private string _solutionDirectoryPath;
        private ITaskItem[] _coverageSettings;

        /// <summary>
        /// Gets or sets the solution directory path
        /// </summary>
        [Required]
        public string SolutionDirectoryPath
        {
            get { return _solutionDirectoryPath; }
            set { _solutionDirectoryPath = value; }
        }
        
        /// <summary>
        /// Gets or sets the Assembly name / percentage pairs.
        /// </summary>
        /// <remarks>
        /// The internal structure of the metaData in the task item is an Assembly Name, and the required code coverage integer.
        /// </remarks>
        [Required]
        public ITaskItem[] CoverageSettings
        {
            get { return _coverageSettings; }
            set { _coverageSettings = value; }
        }


        public override bool Execute()
        {
            
            // Find the coverage file !!!
            string filePath = CodeCoverage.GetCoverageFilePath(SolutionDirectoryPath);
            // The coverage file is located from the solution directory. All assemblies are read
            // from that one file.
            CodeCoverage codeCoverage = new CodeCoverage(filePath);

            // Loop through each assembly / code coverage pair
            foreach (ITaskItem item in _coverageSettings)
            {
                
                string assemblyName = item.GetMetadata(MetaData.AssemblyName);
                // A missing metadata value comes back as an empty string and makes Parse throw. So
                // does a value such as "80%" or "80.5". Either way the task stops with an
                // exception instead of a logged error.
                int requiredCoverage = Int32.Parse(item.GetMetadata(MetaData.RequiredCodeCoverage), CultureInfo.CurrentCulture);

                int actualCoverage = codeCoverage.GetCoverageForAssembly(assemblyName);

                // Coverage equal to the requirement passes. Both values are whole percentages.
                if (actualCoverage < requiredCoverage)
                {
                    string coverageFailureMessage = string.Format(CultureInfo.CurrentCulture,
                    "Code coverage evaluation for assembly '{0}' failed. The required code coverage was {1}% but the actual code coverage was {2}%.",
                    assemblyName, requiredCoverage, actualCoverage);

                    // An error is logged and the loop continues, so every assembly is reported in
                    // one run, and the task fails at the end.
                    Log.LogError(coverageFailureMessage);
                }
                else
                {
                    string coverageSuccessMessage = string.Format(CultureInfo.CurrentCulture,
                        "Code coverage evaluation for assembly '{0}' succeeded. The required code coverage was {1}% and the actual code coverage was {2}%.",
                        assemblyName, requiredCoverage, actualCoverage);

                    Log.LogMessage(coverageSuccessMessage);
                }
            }
            
            
            return !Log.HasLoggedErrors;
        }

        /// <summary>
        /// These names must match the item metadata in the project file, for example
        /// &lt;RequiredCodeCoverage&gt;80&lt;/RequiredCodeCoverage&gt;.
        /// </summary>
        private struct MetaData
        {
            public const string AssemblyName = "AssemblyName";
            public const string RequiredCodeCoverage = "RequiredCodeCoverage";
        }
    }
}
