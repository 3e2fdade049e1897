/*
 * Runs the file-oriented build tasks against files written into a temporary folder for each test:
 * bulk text replacement, XPath checks, file size limits, coverage checks and an XML bulk load.
 * Each helper writes its inputs with TaskRunner.Write, makes the runner the build engine and
 * returns the task or the result of Execute. Each test then reads results back from disk or from
 * the errors and messages the runner collected. Those lists grow across calls within one test, so
 * later assertions index Errors by the order of the failing calls. xUnit creates a new instance
 * for each test, so Dispose removes that test's folder.
 */
using System;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;
using Zalmetia.Blueprint.MSBuild.Tasks;
using Zalmetia.Blueprint.MSBuild.Tasks.SqlServer2005;
using Zalmetia.Blueprint.VisualStudio;

namespace Zalmetia.Blueprint.MSBuild.Tests
{
    public class FileTaskTests : IDisposable
    {
        /// <summary>
        /// One runner per test instance; its folder holds every input and output file.
        /// </summary>
        private readonly TaskRunner _runner = new TaskRunner();

        public void Dispose()
        {
            _runner.Dispose();
        }

        /// <summary>
        /// Writes two config files with three matches of Server=\w+ in all: two in a.config and one
        /// in b.config. The updates file is written under the real machine name, but the task is
        /// given the [MachineName] placeholder, so the task must put in the machine name to find
        /// it. Calling the helper again rewrites both files to their original text.
        /// </summary>
        private BulkFileUpdate BulkFileUpdate(int expected)
        {
            string first = _runner.Write("a.config", "Server=dev;Server=dev");
            string second = _runner.Write("b.config", "Server=dev");
            _runner.Write("updates." + Environment.MachineName + ".xml",
                "<updates><update><find>Server=\\w+</find><replace>Server=build01</replace><expected>" + expected + "</expected></update></updates>");
            BulkFileUpdate task = new BulkFileUpdate();
            task.BuildEngine = _runner;
            task.FilesFileName = _runner.Write("files.xml", "<files><file>" + first + "</file><file>" + second + "</file></files>");
            task.UpdatesFileName = Path.Combine(_runner.Folder, "updates.[MachineName].xml");
            return task;
        }

        [Fact]
        public void BulkFileUpdateReplacesInEveryFileAgainstTheCountSummedOverTheFiles()
        {
            // 3 is the 2 matches in a.config plus the 1 in b.config, so the expected count is
            // summed over the files.
            Assert.True(BulkFileUpdate(3).Execute());

            Assert.Equal("Server=build01;Server=build01", File.ReadAllText(Path.Combine(_runner.Folder, "a.config")));
            Assert.Equal("Server=build01", File.ReadAllText(Path.Combine(_runner.Folder, "b.config")));
        }

        [Fact]
        public void BulkFileUpdateThrowsForAnUnmetExpectationAndForAReadOnlyFile()
        {
            // With 2 expected, the summed count of 3 makes Execute throw rather than return false.
            BlueprintException unmet = Assert.Throws<BlueprintException>(() => BulkFileUpdate(2).Execute());
            Assert.Contains("expected:2; actual:3", unmet.Message);

            // Calling the helper again restores the original text first, so this case starts
            // clean. Marking b.config read-only then makes the write fail. TaskRunner.Dispose
            // clears the attribute so the folder can still be deleted.
            BulkFileUpdate readOnly = BulkFileUpdate(3);
            File.SetAttributes(Path.Combine(_runner.Folder, "b.config"), FileAttributes.ReadOnly);
            IOException error = Assert.Throws<IOException>(() => readOnly.Execute());
            Assert.Contains("read only", error.Message);
        }

        /// <summary>
        /// The declared prefix c maps to urn:config, so c: in an XPath matches elements in that
        /// namespace whether a file binds it to a prefix or uses it as the default namespace.
        /// </summary>
        private bool XmlChecker(string filePaths, string xpaths)
        {
            XmlChecker task = new XmlChecker();
            task.BuildEngine = _runner;
            task.Parameters = "<XmlCheckerParameters xmlns='http://www.schemas.example/Blueprint/MSBuild/Tasks/XmlChecker'>" +
                "<FilePaths>" + filePaths + "</FilePaths>" +
                "<XmlNamespaces><XmlNamespace id='c'>urn:config</XmlNamespace></XmlNamespaces>" +
                "<XPathsToCheck>" + xpaths + "</XPathsToCheck></XmlCheckerParameters>";
            return task.Execute();
        }

        [Fact]
        public void XmlCheckerChecksPrefixedXPathsOverAWildcardPathLeavingOutEachFormOfExclusion()
        {
            // app.xml uses a prefix, while web.xml uses a default namespace and sits in a
            // subfolder; other.xml has only the root element.
            _runner.Write("Config/app.xml", "<c:config xmlns:c='urn:config'><c:mode>Release</c:mode></c:config>");
            _runner.Write("Config/Sub/web.xml", "<config xmlns='urn:config'><endpoint/></config>");
            string other = _runner.Write("other.xml", "<config xmlns='urn:config'/>");
            string folder = _runner.Folder;

            // /c:config matches the root of all three files. /c:config/c:mode exists only in
            // app.xml, so web.xml is excluded by bare file name and other.xml by full path.
            // //c:endpoint exists only in web.xml, so app.xml is excluded by a wildcard and
            // other.xml by full path.
            bool passed = XmlChecker(
                "<FilePath>" + folder + "\\Config\\*.xml</FilePath><FilePath>" + other + "</FilePath>",
                "<XPathToCheck xpath='/c:config'/>" +
                "<XPathToCheck xpath='/c:config/c:mode'><FileExclusions><FileExclusion>web.xml</FileExclusion><FileExclusion>" + other + "</FileExclusion></FileExclusions></XPathToCheck>" +
                "<XPathToCheck xpath='//c:endpoint'><FileExclusions><FileExclusion>" + folder + "\\Config\\*.*</FileExclusion><FileExclusion>" + other + "</FileExclusion></FileExclusions></XPathToCheck>");

            // The log is passed as the failure message, so the collected messages show up if this
            // fails.
            Assert.True(passed, _runner.Log);
            Assert.Contains("has been excluded for XPath '//c:endpoint'", _runner.Log);
            // web.xml is reached only through Config\*.xml, so this line shows the wildcard also
            // takes in files in subfolders.
            Assert.Contains("Sub/web.xml' has been excluded for XPath '/c:config/c:mode'", _runner.Log);
        }

        [Fact]
        public void XmlCheckerFailsOnAnXPathThatFindsNothing()
        {
            string file = _runner.Write("app.xml", "<config xmlns='urn:config'/>");

            // The file has the root element but no c:mode child, so the check fails and logs an
            // error instead of throwing.
            Assert.False(XmlChecker("<FilePath>" + file + "</FilePath>", "<XPathToCheck xpath='/c:config/c:mode'/>"));
            Assert.Contains("The XPath '/c:config/c:mode' for XML File '" + file + "' failed.", _runner.Errors[0].Message);
        }

        /// <summary>
        /// Writes a file of the given byte count and checks it against a limit of 2; maximum and
        /// minimum choose which bound applies.
        /// </summary>
        private bool FileSize(int bytes, bool maximum, bool minimum)
        {
            FileSize task = new FileSize();
            task.BuildEngine = _runner;
            task.FilePaths = new ITaskItem[] { new TaskItem(_runner.Write("file.bin", new string('x', bytes))) };
            task.Size = 2;
            task.Maximum = maximum;
            task.Minimum = minimum;
            return task.Execute();
        }

        [Fact]
        public void FileSizeChecksWholeThousandsOfBytesAgainstTheLimits()
        {
            // Sizes are compared in whole thousands of bytes. 2999 counts as 2, which is not over
            // 2, while 3000 counts as 3 and fails.
            Assert.True(FileSize(2999, true, false));
            Assert.False(FileSize(3000, true, false));
            Assert.Contains("exceeded the limit of '2'", _runner.Errors[0].Message);
            // 1999 counts as 1, under the minimum of 2. Its error is the second in the list
            // because the earlier failure stays there.
            Assert.False(FileSize(1999, false, true));
            Assert.Contains("was below the limit of '2'", _runner.Errors[1].Message);
        }

        [Fact]
        public void FileSizeWithNeitherLimitFails()
        {
            // With both flags false the task has no bound to check, and it fails.
            Assert.False(FileSize(10, false, false));
            Assert.Contains("both set to false", _runner.Errors[0].Message);
        }

        /// <summary>
        /// Builds a coverage document with a single package; the line rate is passed as text so
        /// each test can pick its exact digits.
        /// </summary>
        private static string Coverage(string package, string lineRate)
        {
            return "<coverage><packages><package name='" + package + "' line-rate='" + lineRate + "'/></packages></coverage>";
        }

        [Fact]
        public void CodeCoverageCheckerLogsAnErrorForAnAssemblyBelowItsRequirementOnly()
        {
            // The file sits two folders below the solution directory the task is given, so the
            // task must search subfolders to find it.
            _runner.Write("tests/A/coverage.cobertura.xml",
                "<coverage><packages><package name='Good' line-rate='0.8'/><package name='Poor' line-rate='0.29'/></packages></coverage>");
            CodeCoverageChecker task = new CodeCoverageChecker();
            task.BuildEngine = _runner;
            task.SolutionDirectoryPath = _runner.Folder;
            TaskItem good = new TaskItem("good");
            good.SetMetadata("AssemblyName", "Good");
            // Good's rate of 0.8 equals its required 80 percent and passes. Poor's 0.29 is 29
            // percent against 30 and fails, which gives the single error.
            good.SetMetadata("RequiredCodeCoverage", "80");
            TaskItem poor = new TaskItem("poor");
            poor.SetMetadata("AssemblyName", "Poor");
            poor.SetMetadata("RequiredCodeCoverage", "30");
            task.CoverageSettings = new ITaskItem[] { good, poor };

            Assert.False(task.Execute());

            Assert.Single(_runner.Errors);
            Assert.Contains("'Poor' failed. The required code coverage was 30% but the actual code coverage was 29%", _runner.Errors[0].Message);
            Assert.Contains("'Good' succeeded", _runner.Log);
        }

        [Fact]
        public void CodeCoverageReadsTheNewestFileAndThrowsForAnAssemblyItLacks()
        {
            // The older file is set back one hour, so the nested file written next is the newest
            // and is the one read.
            string older = _runner.Write("a/coverage.cobertura.xml", Coverage("Lib", "0.1"));
            File.SetLastWriteTimeUtc(older, DateTime.UtcNow.AddHours(-1));
            _runner.Write("b/c/coverage.cobertura.xml", Coverage("Lib", "0.555"));

            CodeCoverage coverage = new CodeCoverage(CodeCoverage.GetCoverageFilePath(_runner.Folder));

            // 0.555 gives 55, so the percentage is cut down to a whole number rather than rounded
            // up to 56.
            Assert.Equal(55, coverage.GetCoverageForAssembly("Lib"));
            Assert.Throws<BlueprintException>(() => coverage.GetCoverageForAssembly("Other"));
        }

        [Fact]
        public void SqlXmlBulkLoadLoadsIntoTheStoreAndLogsAMissingFile()
        {
            // The mapping schema ties the Customer element to the Customers relation through
            // sql:relation; the assertion below finds the loaded rows in Customers.xml.
            string schema = _runner.Write("shop.xsd",
                "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:sql='urn:schemas-microsoft-com:mapping-schema'>" +
                "<xsd:element name='Customer' sql:relation='Customers'><xsd:complexType><xsd:attribute name='Name'/></xsd:complexType></xsd:element></xsd:schema>");
            SqlXmlBulkLoad task = new SqlXmlBulkLoad();
            task.BuildEngine = _runner;
            // The data source is a folder under the test folder, and the loaded rows are read back
            // from it.
            task.ConnectionString = "Data Source=" + Path.Combine(_runner.Folder, "store");
            task.MappingSchemaFilePath = schema;
            // The data holds two Customer elements side by side, with no single root element.
            task.XmlFilePath = _runner.Write("data.xml", "<Customer Name='Ada'/><Customer Name='Alan'/>");

            Assert.True(task.Execute());
            Assert.Contains("<Name>Alan</Name>", File.ReadAllText(Path.Combine(_runner.Folder, "store", "Customers.xml")));

            task.MappingSchemaFilePath = Path.Combine(_runner.Folder, "missing.xsd");
            // Errors[0] is the missing-schema error, which shows the earlier successful load
            // logged no error.
            Assert.False(task.Execute());
            Assert.Contains("missing.xsd' was not a valid path", _runner.Errors[0].Message);
        }
    }
}
