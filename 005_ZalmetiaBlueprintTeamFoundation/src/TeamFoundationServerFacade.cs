/*
 * Wraps one TeamFoundationServer connection, built in the constructor from a server name and
 * optional credentials, and hands out its services by type. Dispose releases the connection once;
 * the finalizer only marks the object disposed.
 */
using System;
using System.Net;
using Microsoft.TeamFoundation.Client;
using ITeamFoundationServerFacade=Zalmetia.Blueprint.TeamFoundation.ITeamFoundationServerFacade;

namespace Zalmetia.Blueprint.TeamFoundation
{
    public class TeamFoundationServerFacade : ITeamFoundationServerFacade, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose so later calls do nothing.
        /// </summary>
        private bool _disposed;

        private string _teamFoundationServerName;
        /// <summary>
        /// Stays null when the name-only constructor is used.
        /// </summary>
        private ICredentials _credentials;

        private TeamFoundationServer _teamFoundationServer;

        public TeamFoundationServerFacade(string teamFoundationServerName)
        {
            _teamFoundationServerName = teamFoundationServerName;
            _teamFoundationServer = new TeamFoundationServer(teamFoundationServerName);
        }

        public TeamFoundationServerFacade(string teamFoundationServerName, ICredentials credentials)
        {
            _teamFoundationServerName = teamFoundationServerName;
            _credentials = credentials;
            _teamFoundationServer = new TeamFoundationServer(teamFoundationServerName, credentials);
        }

        public string TeamFoundationServerName
        {
            get { return _teamFoundationServerName; }
        }

        public ICredentials Credentials
        {
            get { return _credentials; }
        }

        public TServiceType GetService<TServiceType>()
        {
            // The returned object is cast directly, so a service of another type throws
            // InvalidCastException.
            return (TServiceType)_teamFoundationServer.GetService(typeof(TServiceType));
        }
        
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The connection is released only on the explicit Dispose path; from the finalizer
                // it may already be finalized.
                if (disposing && _teamFoundationServer != null)
                {
                    _teamFoundationServer.Dispose();
                }

                _disposed = true;
            }
        }

        ~TeamFoundationServerFacade()
        {
            Dispose(false);
        }

        #endregion
    }
}
