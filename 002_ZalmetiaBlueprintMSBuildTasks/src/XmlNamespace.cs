/*
 * One namespace binding for XmlChecker: the id attribute is the prefix and the element's text is
 * the namespace URI, which InitialiseNamespaceManager passes to AddNamespace in that order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    public class XmlNamespace
    {
        private String _id;
        private String _value;

        [XmlText()]
        public String Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [XmlAttribute("id")]
        public String Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
