/*
 * Covers each facade over the per-test state folder from StandInTest: event subscriptions,
 * registration entries, version control labels, work items, the build store and the build
 * controller. Most tests seed an XML state file, call the facade, and then check either the
 * returned values or the file. The seeded order and timestamps are chosen to show how results are
 * filtered and sorted. The build controller test starts with no builds at all.
 */
using System;
using Xunit;
using Zalmetia.Blueprint.TeamFoundation.Build;
using Zalmetia.Blueprint.TeamFoundation.Events;
using Zalmetia.Blueprint.TeamFoundation.VersionControl;
using Zalmetia.Blueprint.TeamFoundation.WorkItemTracking;

namespace Zalmetia.Blueprint.TeamFoundation.Tests
{
    public class FacadeTests : StandInTest
    {
        [Fact]
        public void EventServiceSubscribesListsAndUnsubscribes()
        {
            var events = new EventServiceFacade(Server());
            events.SubscribeToEvent("u", EventTypes.CheckinEvent, "", "u@mail.example", EventDeliveryTypes.Soap);
            // The returned value identifies this subscription for UnsubscribeFromEvent, and the
            // extra Alpha argument ties it to that team project.
            var tagged = events.SubscribeToEvent("u", EventTypes.BuildCompletionEvent, "", "u@mail.example", EventDeliveryTypes.EmailPlaintext, "Alpha");

            Assert.Equal(2, events.ListEventSubscriptions("u").Length);
            // The filter joins the team project and the event type with a colon, so it matches
            // only the tagged subscription.
            Assert.Single(events.ListEventSubscriptions("u", "Alpha:BuildCompletionEvent"));
            Assert.True(events.IsUserSubscribedToEventType("u", "Alpha", EventTypes.BuildCompletionEvent));
            // The untagged checkin subscription does not count for Alpha.
            Assert.False(events.IsUserSubscribedToEventType("u", "Alpha", EventTypes.CheckinEvent));
            events.UnsubscribeFromEvent(tagged);
            Assert.False(events.IsUserSubscribedToEventType("u", "Alpha", EventTypes.BuildCompletionEvent));
            // An unknown delivery type name throws.
            Assert.Throws<BlueprintException>(() => events.SubscribeToEvent("u", EventTypes.CheckinEvent, "", "a", "Pigeon"));
        }

        [Fact]
        public void RegistrationEntriesAreThoseOfTheTool()
        {
            Seed("registration.xml", "<RegistrationEntries><RegistrationEntry Type='Build' /><RegistrationEntry Type='VersionControl' /></RegistrationEntries>");

            // Only the entry whose Type equals the requested tool comes back.
            Assert.Equal("Build", Assert.Single(new RegistrationFacade(Server()).GetRegistrationEntries("Build")).Type);
        }

        [Fact]
        public void GetLabelsGivesAtMostTheNewestLabelsOfThePathNewestFirst()
        {
            // Labels on the path and below it qualify, so V3 counts from the child Src folder,
            // while B1 is newest overall but lies outside the path. Sorted by LastModifiedDate
            // with the newest first, the order is V3, V2, V1. A limit of 2 keeps V3 and V2, and a
            // limit of 10 returns all three.
            Seed("versioncontrol.xml", "<Labels>"
                + "<Label Name='V2' Item='$/Alpha/Main' LastModifiedDate='2024-02-01T00:00:00' />"
                + "<Label Name='V3' Item='$/Alpha/Main/Src' LastModifiedDate='2024-03-01T00:00:00' />"
                + "<Label Name='V1' Item='$/Alpha/Main' LastModifiedDate='2024-01-01T00:00:00' />"
                + "<Label Name='B1' Item='$/Beta' LastModifiedDate='2024-04-01T00:00:00' /></Labels>");
            var versionControl = new VersionControlServerFacade(Server());

            Assert.Equal(new[] { "V3", "V2" }, versionControl.GetLabels("$/Alpha/Main", 2));
            Assert.Equal(new[] { "V3", "V2", "V1" }, versionControl.GetLabels("$/Alpha/Main", 10));
        }

        [Fact]
        public void WorkItemsAreMadeFromTheProjectTypesAndSaved()
        {
            Seed("workitems.xml", "<WorkItemStore><Project Name='Alpha'><WorkItemType Name='Bug' /></Project><Project Name='Beta' /></WorkItemStore>");
            var store = new WorkItemStoreFacade(Server());
            // Bug is the WorkItemType seeded under Alpha.
            var bug = store.InitialiseWorkItem("Alpha", "Bug");
            bug["Title"] = "Crash on start";
            // Saving into a store with no items gives the bug Id 1 and writes its fields to
            // workitems.xml.
            store.BatchSave(new[] { bug });

            Assert.Equal(new[] { "Alpha", "Beta" }, store.GetTeamProjectNames());
            Assert.Equal(1, bug.Id);
            Assert.Contains("<Field Name=\"Title\">Crash on start</Field>", State("workitems.xml"));
        }

        [Fact]
        public void BuildStoreAnswersFromTheRecordedBuilds()
        {
            // CI_9 belongs to Beta, so the queries below ignore it and GetBuildUri on it throws.
            Seed("builds.xml", "<Builds>"
                + "<Build TeamProject='Sirius Ops' BuildType='CI' BuildNumber='CI_3' Status='Failed' StartTime='2024-03-03T00:00:00' />"
                + "<Build TeamProject='Sirius Ops' BuildType='CI' BuildNumber='CI_1' Status='Succeeded' StartTime='2024-03-01T00:00:00' />"
                + "<Build TeamProject='Sirius Ops' BuildType='Setup' BuildNumber='Setup_2' Status='Succeeded' StartTime='2024-03-02T00:00:00' />"
                + "<Build TeamProject='Beta' BuildType='CI' BuildNumber='CI_9' Status='Succeeded' StartTime='2024-03-09T00:00:00' /></Builds>");
            var store = new BuildStoreFacade(Server());

            // Listed with CI_1 before CI_3, which is the reverse of the seeded order.
            Assert.Equal(new[] { "CI_1", "CI_3" }, store.GetListOfBuildNumbers("Sirius Ops", "CI"));
            // Across both types, newest start first: CI_3, then Setup_2, then CI_1, cut to 2.
            Assert.Equal(new[] { "CI_3", "Setup_2" }, store.GetMostRecentBuildNumbers("Sirius Ops", new[] { "CI", "Setup" }, 2));
            // The latest CI build, CI_3, failed, while the only Setup build succeeded.
            Assert.False(store.LastBuildSucceeded("Sirius Ops", "CI"));
            Assert.True(store.LastBuildSucceeded("Sirius Ops", "Setup"));
            Assert.Equal(new DateTime(2024, 3, 3), store.GetDateOfLastBuild("Sirius Ops", "CI"));
            // A type with no builds yields DateTime.MinValue rather than throwing.
            Assert.Equal(DateTime.MinValue, store.GetDateOfLastBuild("Sirius Ops", "Docs"));
            Assert.NotEqual(store.GetBuildUri("Sirius Ops", "CI_1"), store.GetBuildUri("Sirius Ops", "CI_3"));
            Assert.Throws<BlueprintException>(() => store.GetBuildUri("Sirius Ops", "CI_9"));
            store.UpdateBuildLogLocation("Sirius Ops", "CI_1", "/logs/CI_1.txt");
            Assert.Contains("LogLocation=\"/logs/CI_1.txt\"", State("builds.xml"));
        }

        [Fact]
        public void StartBuildRecordsARunningBuildOfTheType()
        {
            var store = new BuildStoreFacade(Server());
            // Nothing is seeded, so no build is running yet.
            Assert.False(store.IsTeamBuildRunning("Alpha", "CI"));

            // Each StartBuild returns a new build number and records that build as running.
            var first = new BuildControllerFacade(Server()).StartBuild("Alpha", "CI", "localhost", "/tmp/ci");
            var second = new BuildControllerFacade(Server()).StartBuild("Alpha", "CI", "localhost", "/tmp/ci");

            Assert.True(store.IsTeamBuildRunning("Alpha", "CI"));
            Assert.Equal(new[] { first, second }, store.GetListOfBuildNumbers("Alpha", "CI"));
            // A count of 5 exceeds the two builds, so both come back with the newest first.
            Assert.Equal(new[] { second, first }, store.GetMostRecentBuildNumbers("Alpha", new[] { "CI" }, 5));
        }
    }
}
