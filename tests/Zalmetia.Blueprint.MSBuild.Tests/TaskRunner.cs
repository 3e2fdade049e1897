/*
 * Collects what the tasks under test log, keeping errors and messages in two lists and dropping
 * warnings and custom events. It also owns a temporary folder created with each instance. Tests
 * write inputs with Write or Compile, run a task, then read Errors, Messages or the combined Log.
 * Dispose removes the folder and everything in it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.CSharp;

namespace Zalmetia.Blueprint.MSBuild.Tests
{
    /// <summary>
    /// The build engine the tasks log to, as MSBuild hands one to each task, and a temporary folder.
    /// </summary>
    public class TaskRunner : IBuildEngine, IDisposable
    {
        public readonly List<BuildErrorEventArgs> Errors = new List<BuildErrorEventArgs>();
        public readonly List<BuildMessageEventArgs> Messages = new List<BuildMessageEventArgs>();
        /// <summary>
        /// A new GUID for each instance keeps the folders of concurrent runners apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "msbuild-tests-" + Guid.NewGuid().ToString("N"));

        public TaskRunner()
        {
            Directory.CreateDirectory(Folder);
        }

        public string Log
        {
            // All messages come first, then all errors, each prefixed with 'error: ' and one per
            // line, so the order between messages and errors is lost.
            get { return string.Join("\n", Messages.Select(message => message.Message).Concat(Errors.Select(error => "error: " + error.Message))); }
        }

        /// <summary>
        /// The name may include subfolders separated by forward slashes; they are created before
        /// writing. Returns the full path, which tests hand on to tasks.
        /// </summary>
        public string Write(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Compiles C# source into an assembly at the path, with mcs through CodeDom.</summary>
        public string Compile(string path, string source, string options = null, params string[] references)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            CompilerParameters parameters = new CompilerParameters(references, path);
            parameters.CompilerOptions = options;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            // All compiler errors go into one exception, one per line, so a test whose source does
            // not compile fails at once.
            if (results.Errors.HasErrors)
            {
                throw new InvalidOperationException(string.Join("\n", results.Errors.Cast<CompilerError>()));
            }
            return path;
        }

        public void Dispose()
        {
            // Read-only flags set by tests are cleared first, so they cannot stop the recursive
            // delete.
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(Folder, true);
        }

        public bool ContinueOnError
        {
            // Reports to tasks that an error should not be treated as something to continue past.
            get { return false; }
        }

        public int LineNumberOfTaskNode
        {
            get { return 0; }
        }

        public int ColumnNumberOfTaskNode
        {
            get { return 0; }
        }

        public string ProjectFileOfTaskNode
        {
            get { return "test.proj"; }
        }

        public void LogErrorEvent(BuildErrorEventArgs e)
        {
            Errors.Add(e);
        }

        public void LogWarningEvent(BuildWarningEventArgs e)
        {
        }

        public void LogMessageEvent(BuildMessageEventArgs e)
        {
            Messages.Add(e);
        }

        public void LogCustomEvent(CustomBuildEventArgs e)
        {
        }

        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            // None of the tasks under test build other projects, so any call fails.
            throw new NotSupportedException();
        }
    }
}
