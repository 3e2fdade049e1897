/*
 * Maps a files root element whose repeated file children, with no wrapper element, become the
 * Items strings; Items stays null until it is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    [XmlRoot("files")]
    public class XmlFiles
    {
        private Collection<String> _items;

        [XmlElement("file")]
        public Collection<String> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }
}
