/*
 * Parses an event XML string and dispatches it to processors chosen from configuration. The root
 * element name is taken as the event type and compared with each configured TfsEventType. Every
 * match creates a new processor of the configured type and hands it the whole document, so several
 * processors may run for one event. Processed stays false when nothing matched.
 */
using System.Xml;
using Zalmetia.Blueprint.TeamFoundation.Configuration;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public class TeamEvent
    {
        readonly XmlDocument _eventXmlDocument;
        bool _processed;

        public TeamEvent( string eventXml )
        {
            _eventXmlDocument = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            _eventXmlDocument.XmlResolver = null;
            _eventXmlDocument.LoadXml( eventXml );
        }

        public bool Processed
        {
            get
            {
                return _processed;
            }
        }

        public void Process( )
        {
            var eventType = _eventXmlDocument.DocumentElement.Name;
            var teamEvents = GenericSingleton<ConfigurationSettings>.Instance.TeamFoundationConfiguration.TeamEvents;
            foreach (TeamEventConfig teamEventConfig in teamEvents)
            {
                if ( teamEventConfig.TfsEventType == eventType )
                {
                    // A configured type that does not implement IEventProcessor makes this cast
                    // throw InvalidCastException.
                    var eventProcessor = (IEventProcessor) System.Activator.CreateInstance( teamEventConfig.ProcessingType );
                    eventProcessor.Process( _eventXmlDocument );
                    _processed = true;
                }
            }
        }
    }
}
