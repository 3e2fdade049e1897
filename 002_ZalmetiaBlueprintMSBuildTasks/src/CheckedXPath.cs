using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    /// <summary>
    /// Container class that for serializing XPath expression information
    /// </summary>
    public class CheckedXPath
    {
        private string _xpath;
        /// <summary>
        /// Starts empty, so an instance created without exclusions holds an empty collection
        /// instead of null.
        /// </summary>
        private Collection<string> _fileExclusions = new Collection<string>();

        /// <summary>
        /// Gets/sets the XPath string the implementer wants to check.
        /// </summary>
        [XmlAttribute("xpath")]
        public string XPath
        {
            // Stored as the "xpath" attribute of the element, not as element text.
            get { return _xpath; }
            set { _xpath = value; }
        }


        /// <summary>
        /// Gets/Sets an array of file names the process will not check.
        /// </summary>
        [XmlArrayItem("FileExclusion")]
        [XmlArray("FileExclusions")]
        public Collection<string> FileExclusions
        {
            get { return _fileExclusions; }
            set { _fileExclusions = value; }
        }
    }
}
