/*
 * Runs the external LibCheck tool three times to compare two sets of assemblies, and fails the
 * task if any run exits nonzero. Execute first extracts LibCheck and its helper files, then stores
 * a snapshot of the first assemblies directory, then one of the second. Last, it compares the two
 * stores, with ComparisonOutputDirectory as the output. The steps must run in that order, since
 * the compare is given both stores. Any failure logs an error, removes the extracted files and
 * returns false without running the later steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    public class LibCheck : Task
    {
        /// <summary>
        /// This relative path and the extraction paths below are resolved against the build
        /// process's current directory. It names the file that _libCheckAssemblyPath writes, with
        /// no backslash, and is made absolute before LibCheck starts in WorkingDirectory.
        /// </summary>
        private string _libCheckDotExePath = "libcheck.exe";
        
        /// <summary>
        /// SetupDependencies writes to these four paths and CleanupDependencies deletes them, so
        /// both rely on the same constants.
        /// </summary>
        private const string _churnReportAssemblyPath = @".\ChurnReport.dll";
        private const string _comCompatAssemblyPath = @".\ComCompat.dll";
        private const string _libCheckAssemblyPath = @".\libcheck.exe";
        private const string _sigHelperAssemblyPath = @".\SigHelper.dll";

        private string _workingDirectory;
        private string _comparisonOutputDirectory;
        private string _firstAssembliesDirectory;
        private string _secondAssembliesDirectory;
        private string _firstStoreFilesDirectory;
        private string _secondStoreFilesDirectory;

        /// <summary>
        /// Not marked Required, yet SetupDependencies combines it into the RefFiles path and
        /// ExecuteLibCheck uses it as the process directory. A null value makes Path.Combine throw
        /// ArgumentNullException.
        /// </summary>
        public string WorkingDirectory
        {
            get { return _workingDirectory; }
            set { _workingDirectory = value; }
        }

        public string ComparisonOutputDirectory
        {
            get { return _comparisonOutputDirectory; }
            set { _comparisonOutputDirectory = value; }
        }

        public string FirstAssembliesDirectory
        {
            get { return _firstAssembliesDirectory; }
            set { _firstAssembliesDirectory = value; }
        }

        public string SecondAssembliesDirectory
        {
            get { return _secondAssembliesDirectory; }
            set { _secondAssembliesDirectory = value; }
        }

        public string FirstStoreFilesDirectory
        {
            get { return _firstStoreFilesDirectory; }
            set { _firstStoreFilesDirectory = value; }
        }

        public string SecondStoreFilesDirectory
        {
            get { return _secondStoreFilesDirectory; }
            set { _secondStoreFilesDirectory = value; }
        }

        public override bool Execute()
        {
            // Write and unwrite dependencies !!!
            String refFilesDirectoryPath = SetupDependencies();

            // Create the firstmodel file !!!
            DirectoryInfo firstDirectory = new DirectoryInfo(FirstAssembliesDirectory);
            // Only the assemblies directory is made absolute, against the current directory; the
            // store directory is passed unchanged. For example, "Store1" and an assemblies
            // directory that resolves to C:\build\v1 give -store Full "Store1" -full
            // "C:\build\v1".
            string firstLibCheckArgs = string.Format(CultureInfo.CurrentCulture,
                "-store Full \"{0}\" -full \"{1}\"", FirstStoreFilesDirectory, firstDirectory.FullName);

            bool passIndicator = ExecuteLibCheck(firstLibCheckArgs);
            if (!passIndicator)
            {
                Log.LogError("The first analysis did not complete successfully. Review the console output for more details.");
                // Every return from Execute calls CleanupDependencies first, with the path
                // SetupDependencies returned.
                CleanupDependencies(refFilesDirectoryPath);
                return false; 
            }

            // Create the second file !!!
            DirectoryInfo secondDirectory = new DirectoryInfo(SecondAssembliesDirectory);
            string secondLibCheckArgs = string.Format(CultureInfo.CurrentCulture,
                "-store Full \"{0}\" -full \"{1}\"", SecondStoreFilesDirectory, secondDirectory.FullName);

            passIndicator = ExecuteLibCheck(secondLibCheckArgs);
            if(!passIndicator)
            {
                Log.LogError("The second analysis did not complete successfully. Review the console output for more details.");
                CleanupDependencies(refFilesDirectoryPath);
                return false;
            }

            // Do the comparison !!! 
            string compareLibCheckArgs = string.Format(CultureInfo.CurrentCulture,
                "-compare \"{0}\" \"{1}\" -out \"{2}\"", FirstStoreFilesDirectory, SecondStoreFilesDirectory, ComparisonOutputDirectory);
            
            // The compare run is given both store directories from the two earlier runs, with
            // ComparisonOutputDirectory as its -out target.
            passIndicator = ExecuteLibCheck(compareLibCheckArgs);
            if(!passIndicator)
            {
                Log.LogError("The comparison did not complete successfully. Review the console output for more details.");
                CleanupDependencies(refFilesDirectoryPath);
                return false;
            }

            CleanupDependencies(refFilesDirectoryPath);
            return true;
        }

        private string SetupDependencies()
        {
            // Create the ref files directory !!! Add it to working directory !!!
            string refFilesDirectory = Path.Combine(_workingDirectory, "RefFiles");

            string blueprintAssemblyName = "Zalmetia.Blueprint.MSBuild";
            string resourceRootName = "Zalmetia.Blueprint.MSBuild.Tasks.Resources.LibCheck";

            // Directory.CreateDirectory does nothing for a directory that already exists, so this
            // check only skips the call.
            if (!Directory.Exists(refFilesDirectory))
            {
                Directory.CreateDirectory(refFilesDirectory);
            }
         
            // Dump required libcheck.exe dependencies !!!
            Resource.GetBinaryFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".ChurnReport.dll", _churnReportAssemblyPath);
            // Each resource name is resourceRootName plus the file name, for example
            // Zalmetia.Blueprint.MSBuild.Tasks.Resources.LibCheck.ComCompat.dll, looked up under
            // blueprintAssemblyName. The destination is the matching constant, relative to the
            // current directory.
            Resource.GetBinaryFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".ComCompat.dll", _comCompatAssemblyPath);
            Resource.GetBinaryFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".libcheck.exe", _libCheckAssemblyPath);
            Resource.GetBinaryFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".SigHelper.dll", _sigHelperAssemblyPath);
            
            // Dump ref files !!!
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.breakIntfcAdds.txt", Path.Combine(refFilesDirectory, "breakIntfcAdds.txt"));
            // The eight reference text files keep their names and go into
            // WorkingDirectory\RefFiles. Their resource names insert ".RefFiles." between the root
            // and the file name.
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.gacload.txt", Path.Combine(refFilesDirectory, "gacload.txt"));
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.header.txt", Path.Combine(refFilesDirectory, "header.txt"));
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.ignorefiles.txt", Path.Combine(refFilesDirectory, "ignorefiles.txt"));
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.splitfiles.txt", Path.Combine(refFilesDirectory, "splitfiles.txt"));
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.splitNamespaces.txt", Path.Combine(refFilesDirectory, "splitNamespaces.txt"));
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.splitranges.txt", Path.Combine(refFilesDirectory, "splitranges.txt"));
            Resource.GetFileAndWriteToPath(blueprintAssemblyName, resourceRootName + ".RefFiles.translations.txt", Path.Combine(refFilesDirectory, "translations.txt"));
            
            // CleanupDependencies later deletes this returned path, so Execute keeps it and passes
            // it on each return.
            return refFilesDirectory;
        }
        
        // Cleanup child files also !!!
        private static void CleanupDependencies(string refFilesDirectory)
        {
            // The RefFiles directory is deleted recursively, along with anything else placed in
            // it. Directory.Delete throws DirectoryNotFoundException if the directory is already
            // gone, while File.Delete does not throw for a missing file.
            Directory.Delete(refFilesDirectory, true);
            File.Delete(_churnReportAssemblyPath);
            File.Delete(_comCompatAssemblyPath);
            File.Delete(_libCheckAssemblyPath);
            File.Delete(_sigHelperAssemblyPath);
        }

        private bool ExecuteLibCheck(string arguments)
        {
            // Each run's arguments are logged at high importance, so the three runs can be told
            // apart in the build log.
            Log.LogMessage(MessageImportance.High, "Starting LibCheck with the following arguments '{0}'.", arguments);
            
            // Start LibCheck !!!
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.GetFullPath(_libCheckDotExePath), arguments);
            startInfo.WorkingDirectory = WorkingDirectory;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            // Output redirection is allowed only when UseShellExecute is false, and CreateNoWindow
            // keeps a console window from opening.
            startInfo.UseShellExecute = false;

            // Hook up the output and get the what we need !!! Standard error is read alongside
            // standard output, so neither pipe fills and stalls LibCheck.
            using (Process libProcess = System.Diagnostics.Process.Start(startInfo))
            {
                System.Threading.Tasks.Task<string> errorRead = libProcess.StandardError.ReadToEndAsync();
                string standardOutput = libProcess.StandardOutput.ReadToEnd();
                // Result blocks until LibCheck closes its standard error, and WaitForExit then
                // makes ExitCode available.
                string errorOutput = errorRead.Result;
                libProcess.WaitForExit();

                // Dump LibCheck output to console !!!
                Console.WriteLine(standardOutput);
                // Standard output is always echoed and logged as a message, whatever the exit
                // code.
                Log.LogMessage(standardOutput);

                // Was an error found !!!
                if (libProcess.ExitCode != 0)
                {
                    Console.WriteLine(errorOutput);
                    // Only a nonzero exit code counts as failure. Standard error is logged as an
                    // error only then, and anything a successful run wrote there is dropped.
                    Log.LogError(errorOutput);
                    return false;
                }
                return true;
            }
        }
    }
}
