/*
 * Defines the shape of the XML passed to XmlChecker's Parameters property. It has a root
 * XmlCheckerParameters element in a fixed namespace holding FilePaths, XmlNamespaces and
 * XPathsToCheck lists, each wrapped in its own container element.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using Zalmetia.Blueprint.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    #region Used By MSBuild
    [XmlRoot(ElementName = "XmlCheckerParameters", Namespace = "http://www.schemas.example/Blueprint/MSBuild/Tasks/XmlChecker")]
    public class XmlCheckerParameters
    {
        /// <summary>
        /// The collections start empty and have no setters, so XmlSerializer fills them in place; a
        /// list left out of the XML stays empty, and XmlChecker's loop over it does nothing.
        /// </summary>
        private Collection<String> _filePaths = new Collection<String>();
        private Collection<XmlNamespace> _xmlNamespaces = new Collection<XmlNamespace>();
        private Collection<CheckedXPath> _xpathsToCheck = new Collection<CheckedXPath>();

        #region Collection Properties
        [XmlArray("FilePaths")]
        [XmlArrayItem("FilePath")]
        public Collection<String> FilePaths
        {
            get { return _filePaths; }
        }

        [XmlArray("XmlNamespaces")]
        [XmlArrayItem("XmlNamespace")]
        public Collection<XmlNamespace> XmlNamespaces
        {
            get { return _xmlNamespaces; }
        }

        [XmlArray("XPathsToCheck")]
        [XmlArrayItem("XPathToCheck")]
        public Collection<CheckedXPath> XPathsToCheck
        {
            get { return _xpathsToCheck; }
        }
        #endregion
    }
    #endregion
}
