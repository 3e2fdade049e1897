/*
 * Answers questions about the builds of a team project from the Team Foundation build store, which
 * the server facade supplies once at construction. Most queries call GetListOfBuilds afresh and
 * reduce the result with LINQ. The last-build checks share GetLastBuild, which takes the final
 * entry of that list. Log-location updates go through GetBuildUri to turn a build number into the
 * store's URI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;

namespace Zalmetia.Blueprint.TeamFoundation.Build
{
    public class BuildStoreFacade : IBuildStoreFacade
    {
        private readonly BuildStore _buildStore;

        public BuildStoreFacade(ITeamFoundationServerFacade teamFoundationServerFacade)
        {
            if (teamFoundationServerFacade == null)
            {
                throw new ArgumentNullException("teamFoundationServerFacade");
            }
            _buildStore = teamFoundationServerFacade.GetService<BuildStore>();
        }

        /// <summary>The build numbers of one build type, oldest first.</summary>
        public string[] GetListOfBuildNumbers(string teamProjectName, string buildTypeName)
        {
            return _buildStore.GetListOfBuilds(teamProjectName, buildTypeName).Select(build => build.BuildNumber).ToArray();
        }

        /// <summary>The numbers of the most recent builds of all the given build types, newest first.</summary>
        public string[] GetMostRecentBuildNumbers(string teamProjectName, string[] buildTypeNames, int numberOfBuilds)
        {
            var builds = new List<BuildData>();
            foreach (var buildTypeName in buildTypeNames)
            {
                builds.AddRange(_buildStore.GetListOfBuilds(teamProjectName, buildTypeName));
            }
            // Builds of every type are pooled before sorting, so the newest overall win: with type
            // A built at 10:00 and 12:00, type B at 11:00 and numberOfBuilds 2, the result is the
            // 12:00 build number, then the 11:00 one.
            return builds.OrderByDescending(build => build.StartTime).Take(numberOfBuilds).Select(build => build.BuildNumber).ToArray();
        }

        public bool LastBuildSucceeded(string teamProjectName, string buildTypeName)
        {
            var lastBuild = GetLastBuild(teamProjectName, buildTypeName);
            // False both when the type has never been built and when its last build ended in any
            // status but Succeeded.
            return lastBuild != null && lastBuild.BuildStatus == BuildStatus.Succeeded;
        }

        public bool IsTeamBuildRunning(string teamProjectName, string buildTypeName)
        {
            return _buildStore.GetListOfBuilds(teamProjectName, buildTypeName).Any(build => build.BuildStatus == BuildStatus.InProgress);
        }

        public void UpdateBuildLogLocation(string teamProjectName, string buildNumber, string logLocation)
        {
            // GetBuildUri throws BlueprintException before any update when the build number is
            // unknown.
            _buildStore.UpdateLogLocation(GetBuildUri(teamProjectName, buildNumber).OriginalString, logLocation);
        }

        public Uri GetBuildUri(string teamProjectName, string buildNumber)
        {
            var buildUri = _buildStore.GetBuildUri(teamProjectName, buildNumber);
            if (buildUri == null)
            {
                var message = string.Format(CultureInfo.CurrentCulture, "The Team Project '{0}' has no build numbered '{1}'.", teamProjectName, buildNumber);
                throw new BlueprintException(message);
            }
            // The Uri constructor throws if the store's string is not a well-formed absolute URI.
            return new Uri(buildUri);
        }

        /// <summary>When the type's last build started, or DateTime.MinValue when it has never been built.</summary>
        public DateTime GetDateOfLastBuild(string teamProjectName, string buildTypeName)
        {
            var lastBuild = GetLastBuild(teamProjectName, buildTypeName);
            return lastBuild == null ? DateTime.MinValue : lastBuild.StartTime;
        }

        private BuildData GetLastBuild(string teamProjectName, string buildTypeName)
        {
            // Null when the type has no builds; otherwise the entry the store lists last.
            return _buildStore.GetListOfBuilds(teamProjectName, buildTypeName).LastOrDefault();
        }
    }
}
