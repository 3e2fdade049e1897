// Stand-in for the Team Foundation event service and registration service (Microsoft.TeamFoundation.Server):
// subscriptions are rows of events.xml and registration entries rows of registration.xml (see StateFolder.cs).
// Nothing is delivered: a subscription is only recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using TeamFoundationStandIn;

namespace Microsoft.TeamFoundation.Server
{
    public enum DeliveryType
    {
        EmailHtml,
        EmailPlaintext,
        Soap
    }

    public enum DeliverySchedule
    {
        Immediate
    }

    public class DeliveryPreference
    {
        public string Address;
        public DeliveryType Type;
        public DeliverySchedule Schedule;
    }

    public class Subscription
    {
        public int ID;
        public string Subscriber;
        public string EventType;
        public string ConditionString;
        public string Tag;
        public DeliveryPreference DeliveryPreference = new DeliveryPreference();
    }

    public interface IEventService
    {
        Subscription[] EventSubscriptions(string userId);
        Subscription[] EventSubscriptions(string userId, string tag);
        int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preferences);
        int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preferences, string tag);
        void UnsubscribeEvent(int subscriptionId);
    }

    public interface IRegistration
    {
        RegistrationEntry[] GetRegistrationEntries(string toolId);
    }

    public class RegistrationEntry
    {
        /// <summary>
        /// Only Type is kept in this stub; the library's RegistrationEntry also lists the tool's
        /// service interfaces, databases, event types and artifact types, none of which
        /// GetRegistrationEntries fills here.
        /// </summary>
        public string Type;
    }

    internal class EventService : IEventService
    {
        private const string FileName = "events.xml";
        private const string RootName = "Subscriptions";

        public Subscription[] EventSubscriptions(string userId)
        {
            return EventSubscriptions(userId, null);
        }

        /// <summary>The user's subscriptions; with a tag, only those made with that tag.</summary>
        public Subscription[] EventSubscriptions(string userId, string tag)
        {
            List<Subscription> subscriptions = new List<Subscription>();
            foreach (XmlElement element in StateFolder.Load(FileName, RootName).DocumentElement.SelectNodes("Subscription"))
            {
                if (element.GetAttribute("Subscriber") == userId && (tag == null || element.GetAttribute("Tag") == tag))
                {
                    Subscription subscription = new Subscription();
                    subscription.ID = int.Parse(element.GetAttribute("Id"), CultureInfo.InvariantCulture);
                    subscription.Subscriber = userId;
                    subscription.EventType = element.GetAttribute("EventType");
                    subscription.ConditionString = element.GetAttribute("ConditionString");
                    subscription.Tag = element.GetAttribute("Tag");
                    subscription.DeliveryPreference.Address = element.GetAttribute("Address");
                    subscription.DeliveryPreference.Type = (DeliveryType)Enum.Parse(typeof(DeliveryType), element.GetAttribute("DeliveryType"));
                    subscription.DeliveryPreference.Schedule = (DeliverySchedule)Enum.Parse(typeof(DeliverySchedule), element.GetAttribute("Schedule"));
                    subscriptions.Add(subscription);
                }
            }
            return subscriptions.ToArray();
        }

        public int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preferences)
        {
            return SubscribeEvent(userId, eventType, filterExpression, preferences, string.Empty);
        }

        /// <summary>Records the subscription and returns its new id.</summary>
        public int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preferences, string tag)
        {
            XmlDocument document = StateFolder.Load(FileName, RootName);
            int id = StateFolder.NextId(document, "Subscription");
            XmlElement element = StateFolder.Add(document, "Subscription");
            element.SetAttribute("Id", id.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("Subscriber", userId);
            element.SetAttribute("EventType", eventType);
            element.SetAttribute("ConditionString", filterExpression);
            element.SetAttribute("Tag", tag);
            element.SetAttribute("Address", preferences.Address);
            element.SetAttribute("DeliveryType", preferences.Type.ToString());
            element.SetAttribute("Schedule", preferences.Schedule.ToString());
            StateFolder.Save(document, FileName);
            return id;
        }

        public void UnsubscribeEvent(int subscriptionId)
        {
            XmlDocument document = StateFolder.Load(FileName, RootName);
            XmlNode element = document.DocumentElement.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "Subscription[@Id='{0}']", subscriptionId));
            if (element != null)
            {
                document.DocumentElement.RemoveChild(element);
                StateFolder.Save(document, FileName);
            }
        }
    }

    internal class Registration : IRegistration
    {
        /// <summary>The entries registered for one tool.</summary>
        public RegistrationEntry[] GetRegistrationEntries(string toolId)
        {
            List<RegistrationEntry> entries = new List<RegistrationEntry>();
            foreach (XmlElement element in StateFolder.Load("registration.xml", "RegistrationEntries").DocumentElement.SelectNodes("RegistrationEntry"))
            {
                if (element.GetAttribute("Type") == toolId)
                {
                    RegistrationEntry entry = new RegistrationEntry();
                    entry.Type = element.GetAttribute("Type");
                    entries.Add(entry);
                }
            }
            return entries.ToArray();
        }
    }
}
