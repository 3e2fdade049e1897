/*
 * Declares event subscription operations. Callers can list a user's subscriptions with or without
 * a tag filter, subscribe with a filter expression, delivery address and type (optionally tagged
 * by team project), unsubscribe by the returned integer id, and check whether a user holds a
 * subscription for an event type in a project.
 */
using Microsoft.TeamFoundation.Server;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public interface IEventServiceFacade
    {
        Subscription[] ListEventSubscriptions( string userId );
        Subscription[] ListEventSubscriptions( string userId, string tag );
        int SubscribeToEvent( string userId, string eventType, string filterExpression, string address,
                              string deliveryType );
        int SubscribeToEvent( string userId, string eventType, string filterExpression, string address,
                              string deliveryType, string teamProjectName );
        void UnsubscribeFromEvent( int subcriptionId );

        bool IsUserSubscribedToEventType( string userId, string teamProjectName, string eventType );
    }
}
