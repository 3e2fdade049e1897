/*
 * Drives the event processors against the per-test state folder from StandInTest. They use the
 * configured Alpha project, whose Alpha.CI build excludes $/Alpha/Docs and whose Alpha.All build
 * does not. Checkin events come from the base class helper. Effects are read back through the
 * build store and event service facades, or straight from the state files.
 */
using System.Xml;
using Xunit;
using Zalmetia.Blueprint.TeamFoundation.Build;
using Zalmetia.Blueprint.TeamFoundation.Configuration;
using Zalmetia.Blueprint.TeamFoundation.Events;

namespace Zalmetia.Blueprint.TeamFoundation.Tests
{
    public class EventTests : StandInTest
    {
        /// <summary>
        /// A new facade on every call, so each list reflects the state files as they stand at that
        /// moment.
        /// </summary>
        private static string[] Builds(string buildType)
        {
            return new BuildStoreFacade(Server()).GetListOfBuildNumbers("Alpha", buildType);
        }

        [Fact]
        public void TeamEventGoesToEachProcessorConfiguredForItsType()
        {
            var checkin = new TeamEvent(Checkin(@"TEST\carol", "$/Alpha/Main/a.cs").OuterXml);
            checkin.Process();
            // An event whose root no processor is configured for leaves Processed false.
            var other = new TeamEvent("<NodeCreatedEvent />");
            other.Process();

            // The checkin reached both the build starter and the subscriber: there is one Alpha.CI
            // build and a build completion subscription for the committer.
            Assert.True(checkin.Processed);
            Assert.Single(Builds("Alpha.CI"));
            Assert.True(new EventServiceFacade(Server()).IsUserSubscribedToEventType(@"TEST\carol", "Alpha", EventTypes.BuildCompletionEvent));
            Assert.False(other.Processed);
        }

        [Fact]
        public void ACheckinStartsEachCiBuildUnlessAllItsItemsAreExcluded()
        {
            var processor = new ContinuousIntegrationEventProcessor();
            // The first checkin touches only Docs, so Alpha.CI skips it while Alpha.All builds.
            // The second also changes Main, so both build. That gives one Alpha.CI build and two
            // Alpha.All builds.
            processor.Process(Checkin(@"TEST\carol", "$/Alpha/Docs/a.txt"));
            processor.Process(Checkin(@"TEST\carol", "$/Alpha/Docs/a.txt", "$/Alpha/Main/b.cs"));

            Assert.Single(Builds("Alpha.CI"));
            Assert.Equal(2, Builds("Alpha.All").Length);
        }

        [Fact]
        public void ShouldBuildCountsEachServerItemOnceAgainstTheExclusions()
        {
            var build = new ContinuousIntegrationBuildConfig();
            build.ChangeExclusions.Add(new ChangeExclusionConfig { Folder = "$/Alpha/Docs" });
            build.ChangeExclusions.Add(new ChangeExclusionConfig { Folder = "$/Alpha/Docs/Old" });

            // Both items sit under an exclusion, so there is no build. In the next case b.txt
            // matches both exclusions and c.cs matches none. Counting matches would give 2 for 2
            // items and wrongly skip, so each item counts once and c.cs forces a build.
            Assert.False(ContinuousIntegrationEventProcessor.ShouldBuild(build, Checkin("u", "$/Alpha/Docs/a.txt", "$/Alpha/Docs/Old/b.txt")));
            Assert.True(ContinuousIntegrationEventProcessor.ShouldBuild(build, Checkin("u", "$/Alpha/Docs/Old/b.txt", "$/Alpha/Main/c.cs")));
        }

        [Fact]
        public void ABuildCompletionSetsTheLogLocationFromTheProjectFormat()
        {
            // Alpha.CI_1 must exist in builds.xml for its log location to be updated.
            Seed("builds.xml", "<Builds><Build TeamProject='Alpha' BuildType='Alpha.CI' BuildNumber='Alpha.CI_1' Status='Succeeded' StartTime='2024-03-01T10:00:00' /></Builds>");
            var completion = new XmlDocument();
            completion.LoadXml("<BuildCompletionEvent><TeamProject>Alpha</TeamProject><Id>Alpha.CI_1</Id></BuildCompletionEvent>");
            new BuildLogLocationUpdateEventProcessor().Process(completion);
            var noLog = new XmlDocument();
            noLog.LoadXml("<BuildCompletionEvent><TeamProject>NoLog</TeamProject><Id>Alpha.CI_1</Id></BuildCompletionEvent>");

            Assert.Contains("LogLocation=\"/drops/Alpha/Alpha.CI_1.log\"", State("builds.xml"));
            // A completion for the NoLog team project throws instead of writing a location.
            Assert.Throws<BlueprintException>(() => new BuildLogLocationUpdateEventProcessor().Process(noLog));
        }

        [Fact]
        public void TheCommitterIsSubscribedToBuildCompletionOnce()
        {
            var processor = new AutoSubscriberEventProcessor();
            processor.Process(Checkin(@"TEST\dave", "$/Alpha/Main/a.cs"));
            // The second checkin by the same committer must not add another subscription, so
            // exactly one exists.
            processor.Process(Checkin(@"TEST\dave", "$/Alpha/Main/b.cs"));

            var subscription = Assert.Single(new EventServiceFacade(Server()).ListEventSubscriptions(@"TEST\dave"));
            Assert.Equal(EventTypes.BuildCompletionEvent, subscription.EventType);
            Assert.Equal("dave@mail.example", subscription.DeliveryPreference.Address);
        }
    }
}
