/*
 * Names the delivery types used when subscribing to server events. AutoSubscriberEventProcessor
 * uses EmailHtml.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Events
{
	public class EventDeliveryTypes
	{
		public const string Soap = "Soap";
		public const string EmailHtml = "EmailHtml";
		public const string EmailPlaintext = "EmailPlaintext";
	}
}
