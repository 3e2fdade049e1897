/*
 * Root of the loaded configuration. It holds team events, team projects and credential sets, and
 * offers lookups that throw when a name is not found instead of returning null. The event
 * processors call GetTeamProject with the project named in an event. They then call
 * GetCredentialSet with that project's CredentialSet key to build the connection.
 */
using System.Globalization;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class TeamFoundationConfig
    {
        #region Private Fields
        
        /// <summary>
        /// All three collections are created with the object and exposed only through getters, so
        /// they are never null and are filled in place.
        /// </summary>
        private TeamEventConfigCollection _teamEvents = new TeamEventConfigCollection();
        private TeamProjectConfigCollection _teamProjects = new TeamProjectConfigCollection();
        private CredentialConfigCollection _credentials = new CredentialConfigCollection();

        #endregion

        #region Public Properties

        public TeamEventConfigCollection TeamEvents
        {
            get { return _teamEvents; }
        }

        public TeamProjectConfigCollection TeamProjects
        {
            get { return _teamProjects; }
        }


        public CredentialConfigCollection Credentials
        {
            get { return _credentials; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Scans in order and returns the first project whose Name equals the argument exactly
        /// (case-sensitive), so a duplicate name later in the list is never reached. A null
        /// argument matches only a project whose Name is null.
        /// </summary>
        public TeamProjectConfig GetTeamProject(string teamProjectName)
        {
            foreach (TeamProjectConfig teamProject in TeamProjects)
            {
                if (teamProject.Name == teamProjectName)
                {
                    return teamProject;
                }
            }

            string message = string.Format(CultureInfo.CurrentCulture, "The Team Project named '{0}' could not be found in the configuration.", teamProjectName);
            throw new BlueprintException(message);
        }

        /// <summary>
        /// Same first-match, exact-equality scan as GetTeamProject, keyed on CredentialConfig.Key.
        /// Throws BlueprintException when no set matches.
        /// </summary>
        public CredentialConfig GetCredentialSet(string key)
        {
            foreach (CredentialConfig credentialSet in Credentials)
            {
                if (credentialSet.Key == key)
                {
                    return credentialSet;
                }
            }

            string message = string.Format(CultureInfo.CurrentCulture, "The Credentials with the Key '{0}' could not be found in the configuration.", key);
            throw new BlueprintException(message);
        }

        #endregion
    }
}
