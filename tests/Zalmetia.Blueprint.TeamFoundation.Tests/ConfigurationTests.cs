/*
 * Checks the configuration section loaded from the test application's config file through
 * GenericSingleton, whose single ConfigurationSettings instance is shared by every test here. The
 * expectations pin values from that file: resolved processing types, team project builds and
 * exclusions, schedules and credentials. The instance outlives each test, so the save test
 * restores the file and refreshes in finally, and later tests see the original section.
 */
using System.IO;
using System.Linq;
using Xunit;
using Zalmetia.Blueprint.TeamFoundation.Configuration;
using Zalmetia.Blueprint.TeamFoundation.Events;

namespace Zalmetia.Blueprint.TeamFoundation.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Counts Update calls so a test can tell which Refresh calls reached it.
        /// </summary>
        private class Observer : IConfigurationObserver
        {
            public int Updates;

            public void Update()
            {
                Updates++;
            }
        }

        private static ConfigurationSettings Settings
        {
            get { return GenericSingleton<ConfigurationSettings>.Instance; }
        }

        [Fact]
        public void TheSectionLoadsThroughTheSingletonWithProcessingTypesResolved()
        {
            var config = Settings.TeamFoundationConfiguration;

            Assert.Equal(typeof(ContinuousIntegrationEventProcessor), config.TeamEvents.Single(e => e.Name == "Ci").ProcessingType);
            var alpha = config.GetTeamProject("Alpha");
            // The placeholders {0} and {1} take the team project and the build number, which gives
            // /drops/Alpha/Alpha.CI_1.log in EventTests.
            Assert.Equal("/drops/{0}/{1}.log", alpha.BuildLogLocation);
            Assert.Equal(new[] { "Alpha.CI", "Alpha.All" }, alpha.ContinuousIntegrationBuilds.Select(b => b.BuildTypeName));
            Assert.Equal("$/Alpha/Docs", alpha.ContinuousIntegrationBuilds[0].ChangeExclusions.Single().Folder);
            Assert.Equal(2, alpha.ScheduledBuilds.Single().TimeToBuild.Hour);
            Assert.Equal("TEST", config.GetCredentialSet("Build").Domain);
        }

        [Fact]
        public void RefreshNotifiesAttachedObserversAndDetachingAStrangerThrows()
        {
            var observer = new Observer();
            // Only the first Refresh happens while the observer is attached, so the count is 1.
            // Detaching an observer that is no longer attached throws.
            Settings.Attach(observer);
            Settings.Refresh();
            Settings.Detach(observer);
            Settings.Refresh();

            Assert.Equal(1, observer.Updates);
            Assert.Throws<BlueprintException>(() => Settings.Detach(observer));
        }

        [Fact]
        public void SaveWritesTheConfigurationBackToTheFile()
        {
            // The config file of the running AppDomain is the one the section is loaded from and
            // saved to.
            var file = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var original = File.ReadAllText(file);
            try
            {
                Settings.TeamFoundationConfiguration.Credentials.Add(new CredentialConfig { Key = "Saved", Username = "u", Password = "p", Domain = "D" });
                Settings.Save();
                Settings.Refresh();

                Assert.Equal("D", Settings.TeamFoundationConfiguration.GetCredentialSet("Saved").Domain);
                // A build entry the change did not touch still appears in the rewritten file, and
                // its exclusion still loads after Refresh, so Save writes back the whole section
                // and not only the new credential.
                Assert.Contains("name=\"AlphaCi\"", File.ReadAllText(file));
                Assert.Equal("$/Alpha/Docs", Settings.TeamFoundationConfiguration.GetTeamProject("Alpha").ContinuousIntegrationBuilds[0].ChangeExclusions[0].Folder);
            }
            finally
            {
                // Restoring the text and then refreshing removes the added credential from both
                // the file and the shared singleton.
                File.WriteAllText(file, original);
                Settings.Refresh();
            }
        }

        [Fact]
        public void AnUnknownTeamProjectOrCredentialKeyThrows()
        {
            Assert.Throws<BlueprintException>(() => Settings.TeamFoundationConfiguration.GetTeamProject("Gamma"));
            Assert.Throws<BlueprintException>(() => Settings.TeamFoundationConfiguration.GetCredentialSet("Nobody"));
        }
    }
}
