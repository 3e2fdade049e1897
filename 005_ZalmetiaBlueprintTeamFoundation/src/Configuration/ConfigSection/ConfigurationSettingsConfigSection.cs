/*
 * Reads the Team Foundation settings from the application's config file into a
 * TeamFoundationConfig object graph, and writes that graph back. Create calls Refresh, which opens
 * the file afresh, keeps the section found there in _section and fills
 * _teamFoundationConfiguration from it through Read. Save and the property setter both run Write
 * to rebuild _section's element from the graph, but only Save writes the file. Refresh or Create
 * must run before the setter or Save, because _section and _configuration are set only there.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// The default configuration provider: the section named ZalmetiaBlueprintTeamFoundation in the
    /// application's config file, holding one TeamFoundationConfig element. The instance that the
    /// factory makes is the provider and the settings; it wraps the section read from the file.
    /// </summary>
    public class ConfigurationSettingsConfigSection : ConfigurationSection, IConfigurationSettingsProvider, IConfigurationSettings
    {
        /// <summary>
        /// The name the section must have in the config file; Refresh throws when no section of
        /// that name exists.
        /// </summary>
        public const string SectionName = "ZalmetiaBlueprintTeamFoundation";

        /// <summary>
        /// The opened config file, set by Refresh and written by Save.
        /// </summary>
        private System.Configuration.Configuration _configuration;
        /// <summary>
        /// The section instance read from the file, not this object; Write edits its element so
        /// that Save can persist it.
        /// </summary>
        private ConfigurationSettingsConfigSection _section;
        /// <summary>
        /// The in-memory graph handed out to callers; each Refresh replaces it with a fresh one,
        /// dropping unsaved changes.
        /// </summary>
        private TeamFoundationConfig _teamFoundationConfiguration;

        /// <summary>
        /// Maps the required TeamFoundationConfig child element, which is what Read and Write work
        /// on.
        /// </summary>
        [ConfigurationProperty("TeamFoundationConfig", IsRequired = true)]
        public TeamFoundationConfigElement TeamFoundation
        {
            get { return (TeamFoundationConfigElement)this["TeamFoundationConfig"]; }
            set { this["TeamFoundationConfig"] = value; }
        }

        /// <summary>
        /// Returns this object as the settings, so the provider and the settings share one state;
        /// each call rereads the file.
        /// </summary>
        public IConfigurationSettings Create()
        {
            Refresh();
            return this;
        }

        public TeamFoundationConfig TeamFoundationConfiguration
        {
            get
            {
                return _teamFoundationConfiguration;
            }
            set
            {
                _teamFoundationConfiguration = value;
                // Updates the section element at once but leaves the file alone until Save.
                Write(value, _section.TeamFoundation);
            }
        }

        /// <summary>Writes the configuration, with any change made to it, back to the config file.</summary>
        public void Save()
        {
            // Rewrites the element first, so changes made inside the graph reach the file as well
            // as a graph that was replaced.
            Write(_teamFoundationConfiguration, _section.TeamFoundation);
            // Modified mode writes the properties that were changed.
            _configuration.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>Reads the section from the config file again.</summary>
        public void Refresh()
        {
            var fileMap = new ExeConfigurationFileMap();
            // Maps the current app domain's config file explicitly, so the file is read from disk
            // now rather than served from ConfigurationManager's cached sections.
            fileMap.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            _configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            // The cast leaves null when the section is declared with another handler type, and
            // that case then fails the same way as a missing section.
            _section = _configuration.GetSection(SectionName) as ConfigurationSettingsConfigSection;
            if (_section == null)
            {
                var message = string.Format(CultureInfo.CurrentCulture, "The configuration file '{0}' has no '{1}' section.", fileMap.ExeConfigFilename, SectionName);
                throw new BlueprintException(message);
            }
            _teamFoundationConfiguration = Read(_section.TeamFoundation);
        }

        /// <summary>
        /// Copies each element collection into a new graph in file order: team events first, then
        /// team projects with their CI and scheduled builds and each CI build's change exclusions,
        /// then credentials.
        /// </summary>
        private static TeamFoundationConfig Read(TeamFoundationConfigElement element)
        {
            var config = new TeamFoundationConfig();
            foreach (TeamEventConfigElement teamEventElement in element.TeamEvents)
            {
                var teamEvent = new TeamEventConfig();
                teamEvent.Name = teamEventElement.Name;
                teamEvent.TfsEventType = teamEventElement.TfsEventType;
                // Resolves the type name now and throws when the type cannot be found, so a bad
                // name makes Refresh, and with it Create, throw.
                teamEvent.ProcessingType = Type.GetType(teamEventElement.ProcessingType, true);
                config.TeamEvents.Add(teamEvent);
            }
            foreach (TeamProjectConfigElement teamProjectElement in element.TeamProjects)
            {
                var teamProject = new TeamProjectConfig();
                teamProject.Name = teamProjectElement.Name;
                teamProject.TeamFoundationServer = teamProjectElement.TeamFoundationServer;
                teamProject.CredentialSet = teamProjectElement.CredentialSet;
                teamProject.BuildLogLocation = teamProjectElement.BuildLogLocation;
                foreach (ContinuousIntegrationBuildConfigElement buildElement in teamProjectElement.ContinuousIntegrationBuilds)
                {
                    var build = new ContinuousIntegrationBuildConfig();
                    build.BuildTypeName = buildElement.BuildTypeName;
                    build.BuildMachine = buildElement.BuildMachine;
                    build.BuildDirectory = buildElement.BuildDirectory;
                    foreach (ChangeExclusionConfigElement exclusionElement in buildElement.ChangeExclusions)
                    {
                        var exclusion = new ChangeExclusionConfig();
                        exclusion.Folder = exclusionElement.Folder;
                        build.ChangeExclusions.Add(exclusion);
                    }
                    teamProject.ContinuousIntegrationBuilds.Add(build);
                }
                foreach (ScheduledBuildConfigElement scheduledElement in teamProjectElement.ScheduledBuilds)
                {
                    var scheduled = new ScheduledBuildConfig();
                    scheduled.Name = scheduledElement.Name;
                    scheduled.BuildTypeName = scheduledElement.BuildTypeName;
                    scheduled.BuildMachine = scheduledElement.BuildMachine;
                    scheduled.BuildDirectory = scheduledElement.BuildDirectory;
                    scheduled.TimeToBuild = scheduledElement.TimeToBuild;
                    teamProject.ScheduledBuilds.Add(scheduled);
                }
                config.TeamProjects.Add(teamProject);
            }
            foreach (CredentialConfigElement credentialElement in element.Credentials)
            {
                var credential = new CredentialConfig();
                credential.Key = credentialElement.Key;
                credential.Username = credentialElement.Username;
                credential.Password = credentialElement.Password;
                credential.Domain = credentialElement.Domain;
                config.Credentials.Add(credential);
            }
            return config;
        }

        /// <summary>
        /// Replaces the element's collections with ones built from the graph; each collection is
        /// cleared first, so entries removed from the graph also vanish from the file.
        /// </summary>
        private static void Write(TeamFoundationConfig config, TeamFoundationConfigElement element)
        {
            element.TeamEvents.Clear();
            foreach (TeamEventConfig teamEvent in config.TeamEvents)
            {
                var teamEventElement = new TeamEventConfigElement();
                teamEventElement.Name = teamEvent.Name;
                teamEventElement.TfsEventType = teamEvent.TfsEventType;
                // Writes the full type name plus the simple assembly name: a type N.T in assembly
                // A becomes "N.T, A", which Type.GetType in Read can resolve when A can be loaded.
                teamEventElement.ProcessingType = teamEvent.ProcessingType.FullName + ", " + teamEvent.ProcessingType.Assembly.GetName().Name;
                element.TeamEvents.Add(teamEventElement);
            }

            // A CI build has no name outside the file: each keeps the name of the element it was read from.
            var buildNames = new Dictionary<string, List<string>>();
            // Must run before TeamProjects.Clear below, because the names come from the elements
            // about to be removed; if two projects share a name, the later project's list is kept.
            foreach (TeamProjectConfigElement teamProjectElement in element.TeamProjects)
            {
                buildNames[teamProjectElement.Name] = new List<string>();
                foreach (ContinuousIntegrationBuildConfigElement buildElement in teamProjectElement.ContinuousIntegrationBuilds)
                {
                    buildNames[teamProjectElement.Name].Add(buildElement.Name);
                }
            }
            element.TeamProjects.Clear();
            foreach (TeamProjectConfig teamProject in config.TeamProjects)
            {
                var teamProjectElement = new TeamProjectConfigElement();
                teamProjectElement.Name = teamProject.Name;
                teamProjectElement.TeamFoundationServer = teamProject.TeamFoundationServer;
                teamProjectElement.CredentialSet = teamProject.CredentialSet;
                teamProjectElement.BuildLogLocation = teamProject.BuildLogLocation;
                List<string> names;
                // A project with no old element of the same name, whether new or renamed, leaves
                // names null.
                buildNames.TryGetValue(teamProject.Name, out names);
                foreach (ContinuousIntegrationBuildConfig build in teamProject.ContinuousIntegrationBuilds)
                {
                    var index = teamProjectElement.ContinuousIntegrationBuilds.Count;
                    var buildElement = new ContinuousIntegrationBuildConfigElement();
                    // Names are matched by position: if project P's file held builds named Main
                    // and Nightly and the graph now holds three, the first two keep Main and
                    // Nightly and the third takes its BuildTypeName.
                    buildElement.Name = names != null && index < names.Count ? names[index] : build.BuildTypeName;
                    buildElement.BuildTypeName = build.BuildTypeName;
                    buildElement.BuildMachine = build.BuildMachine;
                    buildElement.BuildDirectory = build.BuildDirectory;
                    foreach (ChangeExclusionConfig exclusion in build.ChangeExclusions)
                    {
                        var exclusionElement = new ChangeExclusionConfigElement();
                        exclusionElement.Folder = exclusion.Folder;
                        buildElement.ChangeExclusions.Add(exclusionElement);
                    }
                    teamProjectElement.ContinuousIntegrationBuilds.Add(buildElement);
                }
                foreach (ScheduledBuildConfig scheduled in teamProject.ScheduledBuilds)
                {
                    var scheduledElement = new ScheduledBuildConfigElement();
                    scheduledElement.Name = scheduled.Name;
                    scheduledElement.BuildTypeName = scheduled.BuildTypeName;
                    scheduledElement.BuildMachine = scheduled.BuildMachine;
                    scheduledElement.BuildDirectory = scheduled.BuildDirectory;
                    scheduledElement.TimeToBuild = scheduled.TimeToBuild;
                    teamProjectElement.ScheduledBuilds.Add(scheduledElement);
                }
                element.TeamProjects.Add(teamProjectElement);
            }

            // Credentials go back exactly as held in the graph, password included, in graph order.
            element.Credentials.Clear();
            foreach (CredentialConfig credential in config.Credentials)
            {
                var credentialElement = new CredentialConfigElement();
                credentialElement.Key = credential.Key;
                credentialElement.Username = credential.Username;
                credentialElement.Password = credential.Password;
                credentialElement.Domain = credential.Domain;
                element.Credentials.Add(credentialElement);
            }
        }
    }
}
