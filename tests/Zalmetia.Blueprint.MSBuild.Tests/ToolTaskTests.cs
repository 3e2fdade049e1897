/*
 * Runs the tasks that drive external tools: an assembly comparison, local and remote command
 * execution, strong-name resigning, reflection data generation and a web service profile check.
 * One test also covers an SDK path lookup. Assemblies are compiled during the test with
 * TaskRunner.Compile from the two Widget sources. Key pairs and signature checks go through the
 * SDK's strong-name tool via Run. Several tests also assert that no helper executable is left
 * behind in the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;
using Zalmetia.Blueprint.MSBuild.Tasks;
using Zalmetia.Blueprint.MSBuild.Tasks.Sandcastle;

namespace Zalmetia.Blueprint.MSBuild.Tests
{
    public class ToolTaskTests : IDisposable
    {
        /// <summary>
        /// Version 2 drops Widget.Stop and adds Gadget. Spin is in both, so a comparison should
        /// report only the first two changes.
        /// </summary>
        private const string _widgetV1 = "namespace Demo { public class Widget { public void Spin() { } public void Stop() { } } }";
        private const string _widgetV2 = "namespace Demo { public class Widget { public void Spin() { } } public class Gadget { } }";

        private readonly TaskRunner _runner = new TaskRunner();

        public void Dispose()
        {
            _runner.Dispose();
        }

        /// <summary>
        /// The second assembly set is always the compiled version 2. The store and output folder
        /// names are relative, and the output name contains a space; the report is expected under
        /// the working directory.
        /// </summary>
        private LibCheck LibCheck(string firstAssembliesDirectory)
        {
            LibCheck task = new LibCheck();
            task.BuildEngine = _runner;
            task.WorkingDirectory = Directory.CreateDirectory(Path.Combine(_runner.Folder, "work")).FullName;
            task.FirstAssembliesDirectory = firstAssembliesDirectory;
            task.SecondAssembliesDirectory = Path.GetDirectoryName(_runner.Compile(Path.Combine(_runner.Folder, "v2", "Demo.dll"), _widgetV2));
            task.FirstStoreFilesDirectory = "one";
            task.SecondStoreFilesDirectory = "two";
            task.ComparisonOutputDirectory = "compare out";
            return task;
        }

        [Fact]
        public void LibCheckReportsWhatTheSecondVersionRemovedAndAdded()
        {
            string first = Path.GetDirectoryName(_runner.Compile(Path.Combine(_runner.Folder, "v1", "Demo.dll"), _widgetV1));

            Assert.True(LibCheck(first).Execute(), _runner.Log);

            // The report's file name joins the two store folder names.
            string report = File.ReadAllText(Path.Combine(_runner.Folder, "work", "compare out", "onetotwo.txt"));
            Assert.Contains("- Demo.dll: Demo.Widget :: Void Stop()", report);
            Assert.Contains("+ Demo.dll: Demo.Gadget", report);
            Assert.DoesNotContain("Spin", report);
            // The tool is not left in the current directory after the run, and the working
            // directory gets no RefFiles folder.
            Assert.False(File.Exists("libcheck.exe"));
            Assert.False(Directory.Exists(Path.Combine(_runner.Folder, "work", "RefFiles")));
        }

        [Fact]
        public void LibCheckStopsWithAnErrorWhenTheToolFails()
        {
            // A first assembly folder that does not exist makes the first analysis fail. The task
            // logs the tool's error and then its own, and returns false.
            Assert.False(LibCheck(Path.Combine(_runner.Folder, "missing")).Execute());

            Assert.Contains("does not exist", _runner.Errors[0].Message);
            Assert.Contains("The first analysis did not complete successfully", _runner.Errors[1].Message);
            Assert.False(File.Exists("libcheck.exe"));
        }

        /// <summary>
        /// A null machine name and null username run the command locally, without credentials.
        /// </summary>
        private ProcessExecute ProcessExecute(string machineName, string username)
        {
            ProcessExecute task = new ProcessExecute();
            task.BuildEngine = _runner;
            task.MachineName = machineName;
            task.Username = username;
            task.Command = "echo ran here";
            return task;
        }

        [Fact]
        public void ProcessExecuteRunsTheCommandOnThisMachine()
        {
            Assert.True(ProcessExecute(null, null).Execute());

            Assert.Contains("ran here", _runner.Log);
            Assert.Empty(_runner.Errors);
            // Running locally leaves no PsExec.exe in the current directory.
            Assert.False(File.Exists("PsExec.exe"));
        }

        [Fact]
        public void ProcessExecuteFailsWithTheErrorsOfAnUnreachableMachineOrAFailedCommandAndThrowsForAUserWithoutPassword()
        {
            // An unknown machine name fails with a logged error rather than an exception.
            Assert.False(ProcessExecute("elsewhere", null).Execute());
            Assert.Contains("'elsewhere' cannot be reached", _runner.Errors[0].Message);

            ProcessExecute noisy = ProcessExecute(null, null);
            // Writes 20000 lines to standard error and exits with 3. If the task does not drain
            // standard error while the command runs, the command can block on a full pipe.
            noisy.Command = "sh -c \"yes refused | head -n 20000 >&2; exit 3\"";
            // Execute runs on another thread, so a hang fails this assertion after one minute
            // instead of stalling the whole test run.
            System.Threading.Tasks.Task<bool> run = System.Threading.Tasks.Task.Run(() => noisy.Execute());
            Assert.True(run.Wait(TimeSpan.FromMinutes(1)), "ProcessExecute hangs on a full standard error.");
            Assert.False(run.Result);
            // This is Errors[1] because Errors[0] is the unreachable-machine error. Its text
            // starts with the captured standard error lines.
            Assert.StartsWith("refused\nrefused", _runner.Errors[1].Message);

            // A username with no password makes Execute throw.
            Assert.Throws<BlueprintException>(() => ProcessExecute(null, "builder").Execute());
            // Removing PsExec.exe keeps the local test's check that the file is absent independent
            // of the order the tests run in.
            File.Delete("PsExec.exe");
        }

        /// <summary>
        /// Standard output is read to the end before waiting for exit, so a child that fills the
        /// output pipe cannot block. The caller then reads ExitCode.
        /// </summary>
        private static Process Run(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process;
        }

        [Fact]
        public void ResignAssembliesSignsTheMatchingAssembliesWithTheKeyPair()
        {
            string snDotExe = DotNetFrameworkSdkTool.GetSNDotExePath();
            string key = Path.Combine(_runner.Folder, "key.snk");
            // Creates the key pair file; a zero exit code means the tool succeeded.
            Assert.Equal(0, Run(snDotExe, "-q -k \"" + key + "\"").ExitCode);
            // Delay signing leaves the assembly without a valid signature, so verification exits
            // non-zero until the task resigns it.
            string assembly = _runner.Compile(Path.Combine(_runner.Folder, "bin", "Demo.dll"), _widgetV1, "/delaysign+ /keyfile:\"" + key + "\"");
            Assert.NotEqual(0, Run(snDotExe, "-q -v \"" + assembly + "\"").ExitCode);
            ResignAssemblies task = new ResignAssemblies();
            task.BuildEngine = _runner;
            task.AssemblyDirectoryPath = Path.GetDirectoryName(assembly);
            task.AssemblySearchFilters = new ITaskItem[] { new TaskItem("*.dll") };
            task.StrongNameKeyPairPath = key;

            Assert.True(task.Execute());

            Assert.Empty(_runner.Errors);
            Assert.Equal(0, Run(snDotExe, "-q -v \"" + assembly + "\"").ExitCode);
        }

        [Fact]
        public void ResignAssembliesWithoutFiltersLogsAnError()
        {
            ResignAssemblies task = new ResignAssemblies();
            task.BuildEngine = _runner;
            task.AssemblySearchFilters = new ITaskItem[0];

            Assert.False(task.Execute());
            Assert.Contains("No Assembly Search Filters", _runner.Errors[0].Message);
        }

        [Fact]
        public void MRefBuilderWritesTheReflectionDataOfTheMatchedAssemblies()
        {
            _runner.Compile(Path.Combine(_runner.Folder, "bin", "Demo.dll"), _widgetV2);
            MRefBuilder task = new MRefBuilder();
            task.BuildEngine = _runner;
            // The tool is expected next to the test binaries.
            task.MRefBuilderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MRefBuilder.exe");
            // A wildcard path selects every .dll in bin.
            task.AssemblyPaths = new ITaskItem[] { new TaskItem(Path.Combine(_runner.Folder, "bin", "*.dll")) };
            task.OutputXmlFilePath = Path.Combine(_runner.Folder, "reflection.xml");

            Assert.True(task.Execute());
            string reflection = File.ReadAllText(task.OutputXmlFilePath);
            Assert.Contains("<type name=\"Gadget\" kind=\"class\">", reflection);
            Assert.Contains(">Void Spin()</member>", reflection);

            task.AssemblyPaths = new ITaskItem[] { new TaskItem(Path.Combine(_runner.Folder, "missing.dll")) };
            // A path that matches no file makes the task fail.
            Assert.False(task.Execute());
        }

        [Fact]
        public void WebServiceWsiProfileCheckerFailsWhenAWebServiceDoesNotConform()
        {
            // Orders declares Basic Profile 1.1 conformance, Legacy is a web service without that
            // declaration, and Plain is not a web service.
            const string services = "using System.Web.Services; namespace Shop {" +
                " [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)] public class Orders : WebService { }" +
                " public class Legacy : WebService { } public class Plain { } }";
            _runner.Compile(Path.Combine(_runner.Folder, "bin", "Shop.dll"), services, null, "System.dll", "System.Web.Services.dll");
            // A .dll that is not an assembly; the two verdicts below show the scan goes on past
            // it.
            File.WriteAllText(Path.Combine(_runner.Folder, "bin", "notes.dll"), "not an assembly");
            WebServiceWsiProfileChecker task = new WebServiceWsiProfileChecker();
            task.BuildEngine = _runner;
            task.DirectoryToSearch = Path.Combine(_runner.Folder, "bin");

            Assert.False(task.Execute());

            // Exactly one verdict per web service class: Legacy fails at high importance and
            // Orders passes at low importance, while Plain gets none.
            BuildMessageEventArgs[] verdicts = _runner.Messages.Where(message => message.Message.Contains("WSI Basic Profile")).ToArray();
            Assert.Equal(2, verdicts.Length);
            Assert.Contains(verdicts, message => message.Importance == MessageImportance.High && message.Message.Contains("'Shop.Legacy'") && message.Message.Contains("did not conform"));
            Assert.Contains(verdicts, message => message.Importance == MessageImportance.Low && message.Message.Contains("'Shop.Orders'") && message.Message.Contains(" conforms"));
        }

        [Fact]
        public void GetMSTestDotExePathNeedsVS80COMNTOOLS()
        {
            string saved = Environment.GetEnvironmentVariable("VS80COMNTOOLS");
            // The variable is shared by the whole process, so its value is saved here and restored
            // in finally.
            try
            {
                Environment.SetEnvironmentVariable("VS80COMNTOOLS", null);
                BlueprintException error = Assert.Throws<BlueprintException>(() => DotNetFrameworkSdkTool.GetMSTestDotExePath());
                Assert.Contains("'%VS80COMNTOOLS%' does not exist", error.Message);

                Environment.SetEnvironmentVariable("VS80COMNTOOLS", "/vs8/Common7/Tools/");
                string path = DotNetFrameworkSdkTool.GetMSTestDotExePath();
                // The path is the variable's value followed by ..\IDE\ with backslashes, whatever
                // the platform.
                Assert.StartsWith("/vs8/Common7/Tools/..\\IDE\\", path);
                Assert.EndsWith("mstest.exe", path);
            }
            finally
            {
                Environment.SetEnvironmentVariable("VS80COMNTOOLS", saved);
            }
        }
    }
}
