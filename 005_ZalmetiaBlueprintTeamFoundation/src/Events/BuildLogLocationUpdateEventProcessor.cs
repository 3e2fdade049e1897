/*
 * Handles an incoming build event by setting that build's log location on the server. It reads the
 * team project and build number from the event XML and looks up the project. It requires a
 * BuildLogLocation format for the project, fills that format with the project name and build
 * number, and then connects with the project's credential set. BuildStoreFacade writes the
 * resulting location.
 */
using System;
using System.Net;
using System.Xml;
using Zalmetia.Blueprint.TeamFoundation.Build;
using Zalmetia.Blueprint.TeamFoundation.Configuration;
using System.Globalization;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public class BuildLogLocationUpdateEventProcessor : IEventProcessor
	{
        #region XmlNames

        private struct XmlElementNames
        {
            public const string TeamProject = "TeamProject";
            /// <summary>
            /// The build number comes from the event's "Id" child element, not from one named
            /// BuildNumber.
            /// </summary>
            public const string BuildNumber = "Id";
        }

        #endregion

        #region IEventProcessor Members

        public void Process(XmlDocument eventXml)
		{
			if (eventXml == null)
			{
				throw new ArgumentNullException("eventXml");
			}

            // A missing child element makes the indexer return null, so InnerText throws
            // NullReferenceException.
            string teamProjectName = eventXml.DocumentElement[XmlElementNames.TeamProject].InnerText;
            string buildNumber = eventXml.DocumentElement[XmlElementNames.BuildNumber].InnerText;

            Configuration.TeamProjectConfig teamProjectConfig = GenericSingleton<Configuration.ConfigurationSettings>.Instance.TeamFoundationConfiguration.GetTeamProject(teamProjectName);
            // Checked before credentials are looked up or any connection is made, so a project
            // without a log format fails early with a message naming the project.
            if (string.IsNullOrEmpty(teamProjectConfig.BuildLogLocation))
            {
                string message = string.Format(CultureInfo.CurrentCulture, "No 'BuildLogLocation' was configured for Team Project '{0}'.", teamProjectName);
                throw new BlueprintException(message);
            }
            CredentialConfig credentialSet = GenericSingleton<Configuration.ConfigurationSettings>.Instance.TeamFoundationConfiguration.GetCredentialSet(teamProjectConfig.CredentialSet);
            NetworkCredential networkCredential = new NetworkCredential(credentialSet.Username, credentialSet.Password, credentialSet.Domain);
            // A format string that uses an index above {1} throws FormatException here.
            string buildLogLocation = string.Format(CultureInfo.CurrentCulture, teamProjectConfig.BuildLogLocation, teamProjectName, buildNumber);
            // The facade is disposed as soon as the update returns.
            using (TeamFoundationServerFacade facade = new TeamFoundationServerFacade(teamProjectConfig.TeamFoundationServer, networkCredential))
			{
				BuildStoreFacade buildStore = new BuildStoreFacade(facade);
                buildStore.UpdateBuildLogLocation(teamProjectName, buildNumber, buildLogLocation);
			}
		}

        #endregion
    }
}
