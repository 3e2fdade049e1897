using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    /// <summary>
    /// MSBuild task to start any process
    /// </summary>
    public class ProcessExecute : Task
    {
        /// <summary>
        /// This bare file name is extracted to, and deleted from, the build process's current
        /// directory.
        /// </summary>
        private const string _psExecDotExe = "PsExec.exe";
        private string _machineName;
        private string _username;
        private string _password;
        private string _command;

        /// <summary>
        /// Gets or sets the computer name to where the process will be started
        /// </summary>
        /// <remarks>
        /// The machine name is optional and if no value is set the current machine is used.
        /// </remarks>
        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; }
        }

        /// <summary>
        /// An optional username to start the process under.
        /// </summary>
        /// <remarks>
        /// This is an alpha-numeric username used to logon to 'machineName'. This same
        /// user must be used for 'Password'.
        /// </remarks>
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        
        /// <summary>
        /// An option password to start the process under.
        /// </summary>
        /// <remarks>
        /// This is an alpha-numeric password used to logon to 'machineName'. This same
        /// Password must be used for 'Username'.
        /// </remarks>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// The command to execute on the remote machine.
        /// </summary>
        /// <remarks>
        /// An example would be c:\dev\myapp\nunit-console.exe c:\dev\myapp\myapp.nunit.dll
        /// </remarks>
        [Required]
        public string Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public override bool Execute()
        {
            // Write out psexec.exe file making sure it is up to date !!!
            Resource.GetBinaryFileAndWriteToPath("Zalmetia.Blueprint.MSBuild", "Zalmetia.Blueprint.MSBuild.Tasks.Resources.psexec.exe", _psExecDotExe);

            // Throws when only one of Username and Password is set. Only null counts as not set,
            // so an empty string is taken as supplied.
            bool useCurrentIdentity = UseCurrentIdentity();
            // An empty or null MachineName falls back to the local machine, so PsExec always gets
            // an explicit target.
            string machineName = GetMachineNameToUse();
            
            string arguments;
            string loggedArguments;
            if (useCurrentIdentity)
            {
                // For example, MachineName "BUILD01" and Command "cmd /c dir" give "\\BUILD01 cmd
                // /c dir". The four escaped backslashes produce two.
                arguments = string.Format(CultureInfo.CurrentCulture,
                "\\\\{0} {1}",
                machineName, Command);
                loggedArguments = arguments;
            }
            else
            {
                arguments = string.Format(CultureInfo.CurrentCulture,
                "\\\\{0} -u {1} -p {2} {3}",
                machineName, Username, Password, Command);
                // This matches the real arguments except that the password is masked, so the log
                // never contains it. Keep the two formats in step.
                loggedArguments = string.Format(CultureInfo.CurrentCulture,
                "\\\\{0} -u {1} -p {2} {3}",
                machineName, Username, "********", Command);
            }

            Log.LogMessage(_psExecDotExe + " " + loggedArguments);

            // start PSEXEC !!! By its full path: Mono starts a file named by a relative path only
            // when the file is marked executable, and the extracted file is not.
            ProcessStartInfo psExecStart = new ProcessStartInfo(Path.GetFullPath(_psExecDotExe), arguments);
            psExecStart.CreateNoWindow = true;
            psExecStart.RedirectStandardError = true;
            psExecStart.RedirectStandardOutput = true;
            psExecStart.UseShellExecute = false;
            try
            {
                using (Process psExecProcess = Process.Start(psExecStart))
                {
                    // wait for psexec to run command. It might already have completed. Standard
                    // error is read alongside standard output, so neither pipe fills and stalls it.
                    System.Threading.Tasks.Task<string> errorRead = psExecProcess.StandardError.ReadToEndAsync();
                    string standardOutput = psExecProcess.StandardOutput.ReadToEnd();

                    string errorOutput = errorRead.Result;
                    psExecProcess.WaitForExit();

                    // log output and possible errors from psexec !!!
                    Console.WriteLine(standardOutput);
                    Log.LogMessage(standardOutput);

                    // A nonzero exit code is logged as an error, and the task fails.
                    if (psExecProcess.ExitCode != 0)
                    {
                        Console.WriteLine(errorOutput);
                        Log.LogError(errorOutput);
                    }
                }
            }
            finally
            {
                // Removes the extracted PsExec.exe once the process has exited, or failed.
                Cleanup();
            }
            return !Log.HasLoggedErrors;
        }


        private bool UseCurrentIdentity()
        {
            // Only null counts as not supplied here.
            if (Username == null && Password == null)
            {
                return true;
            }
            else if (Username != null && Password != null)
            {
                return false;
            }
            else
            {
                string invalidIdentityMessage = string.Format(CultureInfo.CurrentCulture,
                    "You must supply a username and password for this task, not just one or the other.");
                throw new BlueprintException(invalidIdentityMessage);
            }
        }

        private string GetMachineNameToUse()
        {
            if (string.IsNullOrEmpty(MachineName))
            {
                return System.Environment.MachineName;
            }
            else
            {
                return MachineName;
            }

        }
        
        private static void Cleanup()
        {
            if (File.Exists(_psExecDotExe))
            {
                File.Delete(_psExecDotExe);
            }
        }
    }
}
