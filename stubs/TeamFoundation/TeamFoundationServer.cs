// Stand-in for Microsoft.TeamFoundation.Client.TeamFoundationServer: hands out the stand-in services of
// this folder. The name and credentials are taken as given; there is no network, and every name shares
// the one state that StateFolder names.
using System;
using System.Net;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer : IDisposable
    {
        public TeamFoundationServer(string name)
        {
        }

        public TeamFoundationServer(string name, ICredentials credentials)
        {
        }

        /// <summary>The service of the given type, or null when this server has none.</summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IEventService))
            {
                return new EventService();
            }
            if (serviceType == typeof(IRegistration))
            {
                return new Registration();
            }
            if (serviceType == typeof(VersionControlServer))
            {
                return new VersionControlServer();
            }
            if (serviceType == typeof(WorkItemStore))
            {
                return new WorkItemStore();
            }
            if (serviceType == typeof(BuildStore))
            {
                return new BuildStore();
            }
            if (serviceType == typeof(BuildController))
            {
                return new BuildController();
            }
            return null;
        }

        public void Dispose()
        {
            // Nothing is held open between calls.
        }
    }
}
