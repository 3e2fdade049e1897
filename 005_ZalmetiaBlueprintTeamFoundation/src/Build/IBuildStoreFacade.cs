/*
 * Declares queries and one update over stored builds. Each call is keyed by team project name plus
 * either build type names or a build number, and covers listing recent build numbers, checking the
 * last outcome or running state, setting a log location, and reading a build's URI or last build
 * date.
 */
using System;

namespace Zalmetia.Blueprint.TeamFoundation.Build
{
    public interface IBuildStoreFacade
    {
        string[] GetListOfBuildNumbers(string teamProjectName, string buildTypeName);
        string[] GetMostRecentBuildNumbers( string teamProjectName, string[] buildTypeNames, int numberOfBuilds);
        bool LastBuildSucceeded( string teamProjectName, string buildTypeName );
        bool IsTeamBuildRunning(string teamProjectName, string buildTypeName);
        void UpdateBuildLogLocation(string teamProjectName, string buildNumber, string logLocation);
        Uri GetBuildUri(string teamProjectName, string buildNumber);
        DateTime GetDateOfLastBuild( string teamProjectName, string buildTypeName );
    }
}
