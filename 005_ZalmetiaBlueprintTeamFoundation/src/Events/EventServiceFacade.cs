/*
 * Wraps the server's IEventService, resolved once from the server facade at construction, for
 * listing, creating and removing event subscriptions. Subscriptions made with a team project are
 * tagged "project:eventType", and IsUserSubscribedToEventType looks subscriptions up by that same
 * tag, so both paths must build tags through GenerateTfsTag. Delivery settings are built from an
 * address and a delivery type string, which is mapped onto the server's DeliveryType, and unknown
 * strings are rejected. The static helpers build the tag and a build completion filter expression
 * for callers.
 */
using System;
using System.Globalization;
using Microsoft.TeamFoundation.Server;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public class EventServiceFacade : IEventServiceFacade
    {
        /// <summary>
        /// Set only in the constructor; every instance method delegates to it.
        /// </summary>
        IEventService _eventService;

        public EventServiceFacade( ITeamFoundationServerFacade teamFoundationServerFacade )
        {
            if ( teamFoundationServerFacade == null )
            {
                throw new ArgumentNullException( "teamFoundationServerFacade" );
            }
            _eventService = teamFoundationServerFacade.GetService<IEventService>();
        }

        public Subscription[] ListEventSubscriptions( string userId )
        {
            return _eventService.EventSubscriptions(userId);
        }

        public Subscription[] ListEventSubscriptions( string userId, string tag )
        {
            return _eventService.EventSubscriptions(userId, tag);
        }

        public int SubscribeToEvent( string userId, string eventType, string filterExpression, string address,
                                     string deliveryType )
        {
            return _eventService.SubscribeEvent(userId, eventType, filterExpression, GetDeliveryPreferences(address, deliveryType));
        }

        public int SubscribeToEvent( string userId, string eventType, string filterExpression, string address,
                                     string deliveryType, string teamProjectName )
        {
            // Example: project "Alpha" with CheckinEvent gives the tag "Alpha:CheckinEvent", which
            // is the tag IsUserSubscribedToEventType later searches for.
            var tag = GenerateTfsTag(teamProjectName, eventType);

            return _eventService.SubscribeEvent(userId, eventType, filterExpression, GetDeliveryPreferences(address, deliveryType), tag );
        }

        public void UnsubscribeFromEvent( int subcriptionId )
        {
            _eventService.UnsubscribeEvent( subcriptionId );
        }

        public bool IsUserSubscribedToEventType( string userId, string teamProjectName, string eventType )
        {
            var result = false;

            // The server narrows the list by tag, and each result is then checked for the exact
            // event type; an empty list leaves the result false.
            var tag = GenerateTfsTag(teamProjectName, eventType);
            var subscriptions = ListEventSubscriptions(userId, tag);
            foreach (var subscription in subscriptions)
            {
                if ( subscription.EventType == eventType )
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public static string GenerateBuildCompletionEventFilterExpression( string teamProjectName )
        {
            // Example: project Alpha yields "TeamProject" = 'Alpha'.
            return string.Format( CultureInfo.CurrentCulture, "\"TeamProject\" = '{0}'", teamProjectName );
        }

        public static string GenerateTfsTag( string teamProjectName, string eventType )
        {
            return string.Format( CultureInfo.CurrentCulture, "{0}:{1}", teamProjectName, eventType );
        }

        static DeliveryPreference GetDeliveryPreferences( string address, string deliveryType )
        {
            var userPreferences = new DeliveryPreference();
            userPreferences.Address = address;
            userPreferences.Type = ParseEventDeliveryType(deliveryType);
            // Schedule is always Immediate; only the address and the delivery type vary per call.
            userPreferences.Schedule = DeliverySchedule.Immediate;

            return userPreferences;
        }

        /// <summary>
        /// Exact, case-sensitive match against the EventDeliveryTypes constants; any other value,
        /// null included, reaches default and throws BlueprintException.
        /// </summary>
        static DeliveryType ParseEventDeliveryType( string deliveryType )
        {
            switch ( deliveryType )
            {
                case EventDeliveryTypes.EmailHtml :
                    return DeliveryType.EmailHtml;
                case EventDeliveryTypes.EmailPlaintext :
                    return DeliveryType.EmailPlaintext;
                case EventDeliveryTypes.Soap :
                    return DeliveryType.Soap;
                default:
                    var exceptionMessage = string.Format( CultureInfo.CurrentCulture,
                                                          "The specified event delivery type of '{0}' could not be parsed because it did not match a valid Team Foundation event type.",
                                                          deliveryType );
                    throw new BlueprintException( exceptionMessage );
            }
        }
    }
}
