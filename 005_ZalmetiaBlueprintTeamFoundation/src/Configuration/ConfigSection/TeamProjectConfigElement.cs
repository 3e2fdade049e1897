using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// Configuration element that describes a team project and its builds.
    /// </summary>
    public class TeamProjectConfigElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            // Required, and the key of this element in its collection, so project names must be
            // unique within the section.
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the team foundation server.
        /// </summary>
        /// <value>The team foundation server.</value>
        [ConfigurationProperty("teamFoundationServer", IsRequired = true)]
        public string TeamFoundationServer
        {
            // Kept as plain text; this class does not check that it names a reachable server.
            get { return (string)this["teamFoundationServer"]; }
            set { this["teamFoundationServer"] = value; }
        }

        /// <summary>
        /// Gets or sets the credential set.
        /// </summary>
        /// <value>The credential set.</value>
        [ConfigurationProperty("credentialSet", IsRequired = true)]
        public string CredentialSet
        {
            // Required, but kept as plain text; this class does not check that a credential entry
            // with a matching key exists.
            get { return (string)this["credentialSet"]; }
            set { this["credentialSet"] = value; }
        }

        /// <summary>
        /// Gets or sets the build log location.
        /// </summary>
        /// <value>The build log location.</value>
        [ConfigurationProperty("buildLogLocation", IsRequired = false)]
        public string BuildLogLocation
        {
            // Optional, so callers must handle a project that sets no log location.
            get { return (string)this["buildLogLocation"]; }
            set { this["buildLogLocation"] = value; }
        }

        /// <summary>
        /// Gets or sets the continuous integration builds.
        /// </summary>
        /// <value>The continuous integration builds.</value>
        [ConfigurationProperty("ContinuousIntegrationBuilds", IsRequired = false)]
        [ConfigurationCollection(typeof(ContinuousIntegrationBuildConfigElementCollection))]
        public ContinuousIntegrationBuildConfigElementCollection ContinuousIntegrationBuilds
        {
            // Element names are case-sensitive, so the file must spell this child element exactly
            // as written, unlike the camel-case attributes. When the element is absent, the
            // configuration system supplies an empty collection rather than null.
            get { return (ContinuousIntegrationBuildConfigElementCollection)this["ContinuousIntegrationBuilds"]; }
            set { this["ContinuousIntegrationBuilds"] = value; }
        }

        /// <summary>
        /// Gets or sets the scheduled builds.
        /// </summary>
        /// <value>The scheduled builds.</value>
        [ConfigurationProperty("ScheduledBuilds", IsRequired = false)]
        [ConfigurationCollection(typeof(ScheduledBuildConfigElementCollection))]
        public ScheduledBuildConfigElementCollection ScheduledBuilds
        {
            // Same as above: exact casing in the file, and an empty collection when no scheduled
            // builds are given.
            get { return (ScheduledBuildConfigElementCollection)this["ScheduledBuilds"]; }
            set { this["ScheduledBuilds"] = value; }
        }
    }

    /// <summary>
    /// Collection of team project configuration elements
    /// </summary>
    public class TeamProjectConfigElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets a configuration element in this collection
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns></returns>
        public TeamProjectConfigElement this[int index]
        {
            // The index follows the order in which projects appear in the file or were added.
            get { return (TeamProjectConfigElement)BaseGet(index); }
        }

        /// <summary>
        /// Creates a new element in this collection
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new TeamProjectConfigElement();
        }

        /// <summary>
        /// Gets the key for a configuration element.
        /// </summary>
        /// <param name="element">The element</param>
        /// <returns>Returns the key of the collection element</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keyed by Name, so two projects with the same name cannot both appear in one section,
            // even on different servers.
            return (element as TeamProjectConfigElement).Name;
        }

        /// <summary>
        /// Adds a <see cref="TeamProjectConfigElement" /> to the collection.
        /// </summary>
        /// <param name="item">The <see cref="TeamProjectConfigElement" /> to add.</param>
        public void Add(TeamProjectConfigElement item)
        {
            BaseAdd(item);
        }

        /// <summary>
        /// Removes all <see cref="TeamProjectConfigElement" /> from the collection.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Determines whether the collection contains a <see cref="TeamProjectConfigElement" /> with the specified key.
        /// </summary>
        /// <param name="item">The item to locate in the collection.</param>
        /// <returns></returns>
        public bool Contains(TeamProjectConfigElement item)
        {
            // Matching is by Name only; server and credential values are not compared.
            return BaseIndexOf(item) > -1;
        }

        /// <summary>
        /// Copies the <see cref="TeamProjectConfigElement" /> collection to a compatible one-dimensional <see cref="System.Array" />, starting at the specified destination <see cref="System.Array" /> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array" /> that is the destination of the elements copied from <see cref="TeamProjectConfigElement" />.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        public void CopyTo(TeamProjectConfigElement[] array, int arrayIndex)
        {
            // Array covariance lets the typed array pass as a ConfigurationElement array.
            base.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the <see cref="TeamProjectConfigElement" /> with the specified key from the collection.
        /// </summary>
        /// <param name="item">The TeamProjectConfigElement to remove.</param>
        /// <returns></returns>
        public bool Remove(TeamProjectConfigElement item)
        {
            int count = this.Count;
            this.BaseRemove(this.GetElementKey(item));
            // True only when a project with this name existed; a null item fails when its key is
            // read.
            return this.Count < count;
        }
    }
}
