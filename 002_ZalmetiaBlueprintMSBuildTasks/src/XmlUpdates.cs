/*
 * Maps an updates root element whose repeated update children, with no wrapper element, become
 * XmlUpdate items; Items stays null until it is set.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    [XmlRoot("updates")]
    public class XmlUpdates
    {
        private Collection<XmlUpdate> _items;

        [XmlElement("update")]
        public Collection<XmlUpdate> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }
}
