/*
 * Declares retrieval of up to a given number of label names for a path.
 */
namespace Zalmetia.Blueprint.TeamFoundation.VersionControl
{
    public interface IVersionControlServerFacade
    {
        string[] GetLabels( string sourceControlPath, int maxNumberOfLabels );
    }
}
