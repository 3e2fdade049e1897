/*
 * Reads the event XML file named by the first argument, runs it through TeamEvent.Process and
 * prints what was processed. Then, for each team project in the configuration singleton, it opens
 * a server facade and prints build facts for each continuous-integration build type. Where the
 * event has Id, TeamProject or Committer child elements, it also looks up the build URI for the
 * matching project and lists the committer's event subscriptions. Each server facade is disposed
 * before the next project is handled.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Zalmetia.Blueprint;
using Zalmetia.Blueprint.TeamFoundation;
using Zalmetia.Blueprint.TeamFoundation.Build;
using Zalmetia.Blueprint.TeamFoundation.Configuration;
using Zalmetia.Blueprint.TeamFoundation.Events;

// Runs one Team Foundation event through the processors that App.config names, against the stand-in
// server in stubs/TeamFoundation, then prints what the facades answer about each configured team project.
// Usage: TeamFoundationExample.exe <event xml file>
internal static class Program
{
    private static void Main(string[] args)
    {
        // The file argument is required; with no argument, args[0] throws
        // IndexOutOfRangeException.
        string eventXml = File.ReadAllText(args[0]);
        TeamEvent teamEvent = new TeamEvent(eventXml);
        teamEvent.Process();
        Console.WriteLine("{0}: processed {1}", Path.GetFileName(args[0]), teamEvent.Processed);

        // The event text is parsed again here to read its child elements. The XmlElement indexer
        // returns the first child element of that name, or null.
        XmlDocument eventDocument = new XmlDocument();
        eventDocument.LoadXml(eventXml);
        XmlElement committer = eventDocument.DocumentElement["Committer"];
        XmlElement buildNumber = eventDocument.DocumentElement["Id"];
        XmlElement eventTeamProject = eventDocument.DocumentElement["TeamProject"];

        TeamFoundationConfig configuration = GenericSingleton<ConfigurationSettings>.Instance.TeamFoundationConfiguration;
        foreach (TeamProjectConfig teamProject in configuration.TeamProjects)
        {
            using (TeamFoundationServerFacade server = new TeamFoundationServerFacade(teamProject.TeamFoundationServer))
            {
                BuildStoreFacade buildStore = new BuildStoreFacade(server);
                // The build type names are kept in configured order and are reused both for the
                // combined recent-build query and for the loop below.
                string[] buildTypes = teamProject.ContinuousIntegrationBuilds.Select(build => build.BuildTypeName).ToArray();
                Console.WriteLine("  {0}, most recent builds: {1}", teamProject.Name, string.Join(", ", buildStore.GetMostRecentBuildNumbers(teamProject.Name, buildTypes, 4)));
                foreach (string buildType in buildTypes)
                {
                    // The s format specifier prints a sortable date and time when the value is a
                    // DateTime.
                    Console.WriteLine("  {0}: builds {1}; running {2}; last build succeeded {3}; last build started {4:s}",
                        buildType, string.Join(", ", buildStore.GetListOfBuildNumbers(teamProject.Name, buildType)),
                        buildStore.IsTeamBuildRunning(teamProject.Name, buildType), buildStore.LastBuildSucceeded(teamProject.Name, buildType),
                        buildStore.GetDateOfLastBuild(teamProject.Name, buildType));
                }
                // The build URI is looked up only when the event carries an Id, and only for the
                // project that the event names.
                if (buildNumber != null && teamProject.Name == eventTeamProject.InnerText)
                {
                    Console.WriteLine("  build {0} is {1}", buildNumber.InnerText, buildStore.GetBuildUri(teamProject.Name, buildNumber.InnerText));
                }
                if (committer != null)
                {
                    // The subscriptions are fetched through each project's own server facade, so
                    // the same committer may be listed once per configured project.
                    foreach (var subscription in new EventServiceFacade(server).ListEventSubscriptions(committer.InnerText))
                    {
                        Console.WriteLine("  {0} is subscribed to {1} ({2}) at {3}", committer.InnerText, subscription.EventType, subscription.Tag, subscription.DeliveryPreference.Address);
                    }
                }
            }
        }
    }
}
