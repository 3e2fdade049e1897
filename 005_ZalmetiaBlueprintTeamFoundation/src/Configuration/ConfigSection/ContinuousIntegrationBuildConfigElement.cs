/*
 * Describes one continuous integration build read from configuration. Four required string
 * attributes set its name, build type, machine and directory, and an optional nested collection
 * lists its change exclusions. Each value is stored in the base element's property bag under its
 * attribute name, so every getter and setter must use the same string as its ConfigurationProperty
 * attribute.
 */
using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    public class ContinuousIntegrationBuildConfigElement : ConfigurationElement
    {
        public ContinuousIntegrationBuildConfigElement()
        {
        }

        /// <summary>
        /// IsRequired makes loading fail when the attribute is absent, so Name is set on every
        /// element read from a file; the build collection keys on it.
        /// </summary>
        [ConfigurationProperty("name", IsRequired=true)]
        public string Name
        {
            get
            {
                return (string)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        [ConfigurationProperty("buildTypeName", IsRequired=true)]
        public string BuildTypeName
        {
            get
            {
                return (string)this["buildTypeName"];
            }
            set
            {
                this["buildTypeName"] = value;
            }
        }

        [ConfigurationProperty("buildMachine", IsRequired=true)]
        public string BuildMachine
        {
            get
            {
                return (string)this["buildMachine"];
            }
            set
            {
                this["buildMachine"] = value;
            }
        }

        [ConfigurationProperty("buildDirectory", IsRequired = true)]
        public string BuildDirectory
        {
            get
            {
                return (string)this["buildDirectory"];
            }
            set
            {
                this["buildDirectory"] = value;
            }
        }

        /// <summary>
        /// Unlike the camel-cased attributes, this name is capitalised, so the XML child must be
        /// spelled ChangeExclusions exactly. ConfigurationCollection tells the configuration system
        /// which element type to create for its entries.
        /// </summary>
        [ConfigurationProperty("ChangeExclusions", IsRequired = false)]
        [ConfigurationCollection(typeof(ChangeExclusionConfigElement))]
        public ChangeExclusionConfigElementCollection ChangeExclusions
        {
            get
            {
                return (ChangeExclusionConfigElementCollection)this["ChangeExclusions"];
            }
            set
            {
                this["ChangeExclusions"] = value;
            }
        }
    }
}
