/*
 * Declares a disposable server connection exposing its name, credentials and a typed service
 * lookup, which the facade classes use to resolve their services.
 */
using System;
using System.Net;

namespace Zalmetia.Blueprint.TeamFoundation
{
    public interface ITeamFoundationServerFacade : IDisposable
    {
        string TeamFoundationServerName { get;}
        ICredentials Credentials { get;}
        TServiceType GetService<TServiceType>();
    }
}
