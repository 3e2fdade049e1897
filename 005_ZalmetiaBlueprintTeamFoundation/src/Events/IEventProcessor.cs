/*
 * Declares a handler for a whole event loaded as an XmlDocument; TeamEvent creates implementations
 * via Activator, so they need a public parameterless constructor.
 */
using System.Xml;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public interface IEventProcessor
    {
        void Process( XmlDocument eventXml );
    }
}
