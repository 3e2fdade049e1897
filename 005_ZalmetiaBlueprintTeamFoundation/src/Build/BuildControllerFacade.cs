/*
 * Wraps the Team Foundation build controller behind IBuildControllerFacade, so a build can be
 * started by names alone. The controller is taken from the server facade once, at construction.
 */
using System;
using Microsoft.TeamFoundation.Build.Client;

namespace Zalmetia.Blueprint.TeamFoundation.Build
{
    public class BuildControllerFacade : IBuildControllerFacade
    {
        private readonly BuildController _buildController;

        public BuildControllerFacade(ITeamFoundationServerFacade teamFoundationServerFacade)
        {
            if (teamFoundationServerFacade == null)
            {
                throw new ArgumentNullException("teamFoundationServerFacade");
            }
            // Fetched once here and reused by every StartBuild call on this instance.
            _buildController = teamFoundationServerFacade.GetService<BuildController>();
        }

        /// <summary>Starts a build of the type on the build machine and returns the new build's number.</summary>
        public string StartBuild(string teamProjectName, string buildTypeName, string buildMachineName, string buildDirectory)
        {
            return _buildController.StartBuild(teamProjectName, buildTypeName, buildMachineName, buildDirectory).BuildNumber;
        }
    }
}
