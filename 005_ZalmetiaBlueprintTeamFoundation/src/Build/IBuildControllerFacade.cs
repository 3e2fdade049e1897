/*
 * Declares one operation that starts a build from a team project, build type, build machine and
 * build directory, and returns a string.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Build
{
    public interface IBuildControllerFacade
    {
        string StartBuild( string teamProjectName, string buildTypeName, string buildMachineName, string buildDirectory );
    }
}
