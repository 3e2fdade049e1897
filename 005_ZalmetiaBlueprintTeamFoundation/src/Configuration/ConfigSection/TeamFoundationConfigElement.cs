/*
 * Maps the TeamFoundationConfig XML element onto a .NET ConfigurationElement that has three
 * required child collections: team events, team projects and credentials. Each property reads and
 * writes through the base class indexer. The string key it uses must match the name in its
 * ConfigurationProperty attribute, or the indexer will not find the value that was loaded.
 */
using System.Configuration;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    [XmlRootAttribute("TeamFoundationConfig", Namespace = "http://schemas.example/Blueprint/TeamFoundation/Configuration")]
	public class TeamFoundationConfigElement : ConfigurationElement
	{
        /// <summary>
        /// IsRequired makes the configuration system reject a section that lacks this child
        /// element, instead of handing back an empty collection.
        /// </summary>
        [ConfigurationProperty("TeamEvents", IsRequired=true)]
        [ConfigurationCollection(typeof(TeamEventConfigElementCollection))]
		public TeamEventConfigElementCollection TeamEvents
		{
			get
			{
				return (TeamEventConfigElementCollection)this["TeamEvents"];
			}
			set
			{
				this["TeamEvents"] = value;
			}
		}

        /// <summary>
        /// Same pattern as TeamEvents, stored under the "TeamProjects" key.
        /// </summary>
        [ConfigurationProperty("TeamProjects", IsRequired = true)]
        [ConfigurationCollection(typeof(TeamProjectConfigElement))]
        public TeamProjectConfigElementCollection TeamProjects
        {
            get
            {
                return (TeamProjectConfigElementCollection)this["TeamProjects"];
            }
            set
            {
                this["TeamProjects"] = value;
            }
        }

        /// <summary>
        /// Same pattern again, stored under the "Credentials" key.
        /// </summary>
        [ConfigurationProperty("Credentials", IsRequired = true)]
        [ConfigurationCollection(typeof(CredentialConfigElement))]
        public CredentialConfigElementCollection Credentials
        {
            get
            {
                return (CredentialConfigElementCollection)this["Credentials"];
            }
            set
            {
                this["Credentials"] = value;
            }
        }
	}
}
