/*
 * Runs the build number generator and the log location updater against builds listed in a
 * builds.xml file that each test writes into the runner's folder. The constructor points the
 * folder environment variable at that folder, and Dispose restores its earlier value, so the tasks
 * read and write that file during the test. Expected numbers are built from _today, so the
 * assertions hold on whatever day the tests run.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;
using Zalmetia.Blueprint.MSBuild.Tasks.TeamFoundation;

namespace Zalmetia.Blueprint.MSBuild.Tests
{
    /// <summary>
    /// Runs the tasks against part 005's stand-in server, whose builds this class seeds in a folder
    /// of its own.
    /// </summary>
    public class TeamFoundationTaskTests : IDisposable
    {
        private const string _standInFolderVariable = "TEAM_FOUNDATION_STANDIN_FOLDER";

        private readonly TaskRunner _runner = new TaskRunner();
        private readonly string _savedStandInFolder = Environment.GetEnvironmentVariable(_standInFolderVariable);
        /// <summary>
        /// The day stamp used in build numbers is the last digit of the year followed by the
        /// two-digit month and day, so it is always five digits.
        /// </summary>
        private readonly string _today = (DateTime.Now.Year % 10).ToString(CultureInfo.InvariantCulture) + DateTime.Now.ToString("MMdd", CultureInfo.InvariantCulture);

        public TeamFoundationTaskTests()
        {
            Environment.SetEnvironmentVariable(_standInFolderVariable, _runner.Folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(_standInFolderVariable, _savedStandInFolder);
            _runner.Dispose();
        }

        /// <summary>
        /// Each build starts on the day given by its position plus one, so later arguments are
        /// newer builds. The single-digit day in the format covers at most nine builds.
        /// </summary>
        private void SeedBuilds(params string[] buildNumbers)
        {
            string builds = string.Empty;
            for (int i = 0; i < buildNumbers.Length; i++)
            {
                builds += string.Format(CultureInfo.InvariantCulture,
                    "<Build TeamProject='Shop' BuildType='Shop.CI' BuildNumber='{0}' Status='Succeeded' StartTime='2024-03-0{1}T10:00:00' />", buildNumbers[i], i + 1);
            }
            _runner.Write("builds.xml", "<Builds>" + builds + "</Builds>");
        }

        /// <summary>
        /// Searches at most five builds of Shop.CI in Shop, with labels carrying the Shop prefix.
        /// </summary>
        private BuildNumberGenerator Generator()
        {
            BuildNumberGenerator task = new BuildNumberGenerator();
            task.BuildEngine = _runner;
            task.TeamFoundationServerName = "localhost";
            task.TeamProjectName = "Shop";
            task.BuildTypeNames = new ITaskItem[] { new TaskItem("Shop.CI") };
            task.MaxNumberOfBuildNumbersToSearch = 5;
            task.BuildLabelPrefix = "Shop";
            return task;
        }

        [Fact]
        public void BuildNumberGeneratorStartsASequenceWhenNoBuildHasTheLabelForm()
        {
            // This build number lacks the 'Shop-' label form, so no previous number is found. The
            // sequence starts from the initial major and minor numbers with a last part of 0.
            SeedBuilds("Shop.CI_20240301.1");
            BuildNumberGenerator task = Generator();
            task.InitialMajorBuildNumber = 2;
            task.InitialMinorBuildNumber = 1;

            Assert.True(task.Execute());

            Assert.Null(task.PreviousBuildNumber);
            Assert.Equal("2.1." + _today + ".0", task.NewBuildNumber);
            Assert.Equal("Shop-2.1." + _today + ".0", task.NewBuildLabel);
            // The version number replaces the month and day with the three-digit day of the year
            // and keeps the year digit in front.
            string dayOfYear = DateTime.Now.DayOfYear.ToString("000", CultureInfo.InvariantCulture);
            Assert.Equal("2.1." + _today.Substring(0, 1) + dayOfYear + ".0", task.NewVersionNumber);
        }

        [Fact]
        public void BuildNumberGeneratorFollowsTheNewestLabelOfTheSameDayWithCredentials()
        {
            // Two labelled builds from today, .3 and .4, with an unlabelled one between them. .4
            // has the latest start time, so the next number is .5.
            SeedBuilds("Shop-1.0." + _today + ".3", "Shop.CI_20240302.1", "Shop-1.0." + _today + ".4");
            BuildNumberGenerator task = Generator();
            task.Username = "builder";
            task.Password = "secret";
            task.Domain = "SHOP";

            Assert.True(task.Execute());

            Assert.Equal("Shop-1.0." + _today + ".4", task.PreviousBuildLabel);
            Assert.Equal("1.0." + _today + ".5", task.NewBuildNumber);
        }

        [Fact]
        public void BuildNumberGeneratorRestartsTheCountOnANewDay()
        {
            // 105 is not today's five-digit stamp, so the count after it restarts at 0 while the
            // major and minor numbers 1.0 carry over.
            SeedBuilds("Shop-1.0.105.7");

            BuildNumberGenerator task = Generator();
            Assert.True(task.Execute());

            Assert.Equal("1.0.105.7", task.PreviousBuildNumber);
            // The expectation matches 105 read as year digit 0 with month 01 and day 05, which is
            // day 5 of the year and so gives 0005.
            Assert.Equal("1.0.0005.7", task.PreviousVersionNumber);
            Assert.Equal("1.0." + _today + ".0", task.NewBuildNumber);
        }

        [Fact]
        public void BuildLogLocationUpdaterRecordsTheLogOfTheNamedBuild()
        {
            // Two builds; only the second, the one named by BuildNumber, should gain the
            // LogLocation attribute.
            SeedBuilds("Shop-1.0.40301.1", "Shop-1.0.40302.1");
            BuildLogLocationUpdater task = new BuildLogLocationUpdater();
            task.BuildEngine = _runner;
            task.TeamFoundationServerName = "localhost";
            task.TeamProjectName = "Shop";
            task.BuildNumber = "Shop-1.0.40302.1";
            task.LogLocation = "/logs/40302.1.log";

            Assert.True(task.Execute());
            Assert.Contains("BuildNumber=\"Shop-1.0.40302.1\" Status=\"Succeeded\" StartTime=\"2024-03-02T10:00:00\" LogLocation=\"/logs/40302.1.log\"",
                File.ReadAllText(Path.Combine(_runner.Folder, "builds.xml")));

            // A build number that is not in the file makes Execute throw rather than return false.
            task.BuildNumber = "Shop-9.9.40302.1";
            Assert.Throws<BlueprintException>(() => task.Execute());
        }
    }
}
