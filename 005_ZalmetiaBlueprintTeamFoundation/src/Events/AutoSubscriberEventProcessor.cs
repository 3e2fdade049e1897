using System;
using System.Net;
using System.Xml;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    /// <summary>
	/// Subscribes a user to events relevant to their committing.
	/// </summary>
    public class AutoSubscriberEventProcessor : IEventProcessor
	{
        #region XML Constants

        private struct XmlElementNames
        {
            public const string Committer = "Committer";
            public const string TeamProject = "TeamProject";
        }

        #endregion

        #region IEventProcessor Members

        public void Process(XmlDocument eventXml)
		{
			if (eventXml == null)
			{
				throw new ArgumentNullException("eventXml");
			}

            string teamProjectName = eventXml.DocumentElement[XmlElementNames.TeamProject].InnerText;
            Configuration.TeamProjectConfig teamProjectConfig = GenericSingleton<Configuration.ConfigurationSettings>.Instance.TeamFoundationConfiguration.GetTeamProject(teamProjectName);
            Configuration.CredentialConfig credentialSet = GenericSingleton<Configuration.ConfigurationSettings>.Instance.TeamFoundationConfiguration.GetCredentialSet(teamProjectConfig.CredentialSet);
            NetworkCredential networkCredential = new NetworkCredential(credentialSet.Username, credentialSet.Password, credentialSet.Domain);

			using (TeamFoundationServerFacade facade = new TeamFoundationServerFacade(teamProjectConfig.TeamFoundationServer, networkCredential))
			{
				EventServiceFacade eventService = new EventServiceFacade(facade);
				string committer = eventXml.DocumentElement[XmlElementNames.Committer].InnerText;
				// Check to see if the committer is subscribed to BuildCompletionEvent
				bool alreadySubscribed = eventService.IsUserSubscribedToEventType(committer, teamProjectName, EventTypes.BuildCompletionEvent);
				if (!alreadySubscribed)
				{
					// if they aren't auto subscribe, and from that we get our XPATH and email addresses.

					string eventType = EventTypes.BuildCompletionEvent;
					string expression = EventServiceFacade.GenerateBuildCompletionEventFilterExpression(teamProjectName);
					string deliveryType = EventDeliveryTypes.EmailHtml;
					// For our purposes here, we'll just assume the committer uses his domain username for the email address.
					// This is never true though, but at the time of writing the code it was about the least worst solution.
					string email = GetEmailAddressForUser(committer);
					// Send the subscription request
					eventService.SubscribeToEvent(committer, eventType, expression, email, deliveryType, teamProjectName);
				}
			}
		}

        #endregion

        #region Private Methods

        private static string GetEmailAddressForUser(string username)
        {
            // Assumption that the committer is using their domain username for mailing.
            string[] nameParts = username.Split(@"\".ToCharArray());
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}@mail.example", nameParts[1]);
        }

        #endregion
    }
}
