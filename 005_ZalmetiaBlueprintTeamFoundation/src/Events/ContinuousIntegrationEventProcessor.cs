/*
 * Starts continuous integration builds in response to a check-in event. Process looks up the
 * event's team project and its credential set. For each configured CI build that ShouldBuild
 * approves, it opens a server connection and starts that build. ShouldBuild skips a build only
 * when every artifact in the check-in falls under one of the build's excluded folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Zalmetia.Blueprint.TeamFoundation.Build;
using Zalmetia.Blueprint.TeamFoundation.Configuration;
using System.Globalization;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public class ContinuousIntegrationEventProcessor : IEventProcessor
    {
        #region XmlNames

        private struct XmlElementNames
        {
            public const string Committer = "Committer";
            public const string TeamProject = "TeamProject";
        }

        #endregion

        #region Public Methods

        public void Process(XmlDocument eventXml)
        {
            if (eventXml == null)
            {
                throw new ArgumentNullException("eventXml");
            }

            // The XPath in ShouldBuild assumes this document's root element is CheckinEvent.
            string teamProjectName = eventXml.DocumentElement[XmlElementNames.TeamProject].InnerText;

            // Lookups throw BlueprintException for an unknown project or credential key, and then
            // no build is started.
            Configuration.TeamProjectConfig teamProjectConfig = GenericSingleton<Configuration.ConfigurationSettings>.Instance.TeamFoundationConfiguration.GetTeamProject(teamProjectName);
            Configuration.CredentialConfig credentialSet = GenericSingleton<Configuration.ConfigurationSettings>.Instance.TeamFoundationConfiguration.GetCredentialSet(teamProjectConfig.CredentialSet);
            NetworkCredential networkCredential = new NetworkCredential(credentialSet.Username, credentialSet.Password, credentialSet.Domain);

            // Each matching build gets its own facade, opened and disposed around a single
            // StartBuild call. One event can therefore start several builds in turn.
            foreach (Configuration.ContinuousIntegrationBuildConfig continuousIntegrationBuild in teamProjectConfig.ContinuousIntegrationBuilds)
            {
                if (ShouldBuild(continuousIntegrationBuild, eventXml))
                {
                    using (TeamFoundationServerFacade facade = new TeamFoundationServerFacade(teamProjectConfig.TeamFoundationServer, networkCredential))
                    {
                        BuildControllerFacade buildController = new BuildControllerFacade(facade);
                        buildController.StartBuild(teamProjectConfig.Name, continuousIntegrationBuild.BuildTypeName, continuousIntegrationBuild.BuildMachine, continuousIntegrationBuild.BuildDirectory);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the artifacts that have a non-empty ServerItem. It then gathers into a set every
        /// artifact whose ServerItem starts with any exclusion folder, so an artifact matched by
        /// two folders counts once. The build runs when some artifact is left over. Example: 3
        /// artifacts, 2 of them under an excluded folder: 3 &gt; 2, so the build runs. If all 3
        /// match, 3 &gt; 3 is false and the build is skipped.
        /// </summary>
        public static bool ShouldBuild(ContinuousIntegrationBuildConfig continuousIntegrationBuild, XmlDocument checkinEventXml)
        {
            if (continuousIntegrationBuild.ChangeExclusions.Count > 0)
            {
                HashSet<XmlNode> excludedServerItems = new HashSet<XmlNode>();
                
                // The paths are relative to the document node, so they match only when the root
                // element is CheckinEvent.
                string xpathAllServerItems = "CheckinEvent/Artifacts/Artifact[@ServerItem != '']";
                int serverItemCount = checkinEventXml.SelectNodes(xpathAllServerItems).Count;

                foreach (ChangeExclusionConfig changeExclusion in continuousIntegrationBuild.ChangeExclusions)
                {
                    // starts-with is a plain prefix test, so a folder such as "$/P/Doc" also
                    // matches "$/P/Docs/...".
                    string xpathServerItemsWithExclusion = string.Format(CultureInfo.CurrentCulture, "CheckinEvent/Artifacts/Artifact[starts-with(@ServerItem, '{0}')]", changeExclusion.Folder);
                    XmlNodeList serverItemsWithExclusion = checkinEventXml.SelectNodes(xpathServerItemsWithExclusion);
                    excludedServerItems.UnionWith(serverItemsWithExclusion.Cast<XmlNode>());
                }
                return serverItemCount > excludedServerItems.Count;
            }
            // With no exclusions configured, every check-in triggers the build.
            return true;
        }
        #endregion
    }
}
