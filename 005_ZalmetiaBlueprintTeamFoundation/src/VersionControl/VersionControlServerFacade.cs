/*
 * Queries all labels for a source control path at the latest version from the VersionControlServer
 * resolved at construction. It returns the names of at most the requested number, read backwards
 * from the end of the array the server returns.
 */
using System;
using System.Collections;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Zalmetia.Blueprint.TeamFoundation.VersionControl
{
    public class VersionControlServerFacade : IVersionControlServerFacade
    {
        private readonly VersionControlServer _versionControlServer;

        public VersionControlServerFacade( ITeamFoundationServerFacade teamFoundationServerFacade )
        {
            if ( teamFoundationServerFacade == null )
            {
                throw new ArgumentNullException( "teamFoundationServerFacade" );
            }
            _versionControlServer = teamFoundationServerFacade.GetService<VersionControlServer>();
        }

        public string[] GetLabels( string sourceControlPath, int maxNumberOfLabels )
        {
            var versionControlLabels = _versionControlServer.QueryLabels( null, null, null, false, sourceControlPath,
                                                                          VersionSpec.Latest );

            var numberOfLabels = versionControlLabels.Length;

            //Required to handle scenarios where there is less than "Max..." attribute value.
            var labelsToRetrieve = numberOfLabels > maxNumberOfLabels ? maxNumberOfLabels : numberOfLabels;

            var labels = new ArrayList(labelsToRetrieve);
            // Counts down from the last index. For example, 5 labels with max 3 gives i = 4, 3, 2,
            // so the result is the last three names in reverse order. A max of 0, or no labels at
            // all, gives an empty array.
            for ( var i = numberOfLabels - 1; i > numberOfLabels - labelsToRetrieve - 1; i-- )
            {
                labels.Add(versionControlLabels[i].Name);
            }

            return (string[])labels.ToArray(typeof(string));
        }
    }
}
