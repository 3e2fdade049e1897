using System.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection
{
    /// <summary>
    /// A server folder whose changes alone do not start the enclosing CI build.
    /// </summary>
    public class ChangeExclusionConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("folder", IsRequired = true)]
        public string Folder
        {
            get
            {
                return (string)this["folder"];
            }
            set
            {
                this["folder"] = value;
            }
        }
    }
}
