/*
 * Describes one team project: the server it lives on, which credential set to connect with, how to
 * form build log locations, and the builds it runs on check-in or on a schedule.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class TeamProjectConfig
    {
        #region Private Members

        private string _name;
        private string _teamFoundationServer;
        /// <summary>
        /// Holds a CredentialConfig.Key, not the credentials themselves.
        /// </summary>
        private string _credentialSet;
        /// <summary>
        /// Used as a composite format string with {0} as the team project name and {1} as the build
        /// number. For example, "logs/{0}/{1}" with project "Alpha" and build "42" gives
        /// "logs/Alpha/42".
        /// </summary>
        private string _buildLogLocation;
        /// <summary>
        /// Both build collections are created with the object and exposed only through getters.
        /// </summary>
        private ContinuousIntegrationBuildConfigCollection _continuousIntegrationBuilds = new ContinuousIntegrationBuildConfigCollection();
        private ScheduledBuildConfigCollection _scheduledBuilds = new ScheduledBuildConfigCollection();

        #endregion

        #region public Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string TeamFoundationServer
        {
            get { return _teamFoundationServer; }
            set { _teamFoundationServer = value; }
        }

        public string CredentialSet
        {
            get { return _credentialSet; }
            set { _credentialSet = value; }
        }

        public string BuildLogLocation
        {
            get { return _buildLogLocation; }
            set { _buildLogLocation = value; }
        }

        public ContinuousIntegrationBuildConfigCollection ContinuousIntegrationBuilds
        {
            get { return _continuousIntegrationBuilds; }
        }

        public ScheduledBuildConfigCollection ScheduledBuilds
        {
            get { return _scheduledBuilds; }
        }

        #endregion
    }
}
