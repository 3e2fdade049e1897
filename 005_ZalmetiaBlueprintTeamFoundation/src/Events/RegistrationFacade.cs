/*
 * Wraps the server's IRegistration service, resolved once from the server facade at construction,
 * and passes registration entry lookups for a tool id straight through to it.
 */
using System;
using Microsoft.TeamFoundation.Server;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public class RegistrationFacade : IRegistrationFacade
    {
        IRegistration _registration;

        /// <summary>
        /// Private, so an instance cannot be built without a server facade.
        /// </summary>
        RegistrationFacade()
        {
        }

        public RegistrationFacade( ITeamFoundationServerFacade teamFoundationServerFacade )
        {
            if ( teamFoundationServerFacade == null )
            {
                throw new ArgumentNullException( "teamFoundationServerFacade" );
            }
            _registration = teamFoundationServerFacade.GetService<IRegistration>();
        }

        public RegistrationEntry[] GetRegistrationEntries( string toolId )
        {
            return _registration.GetRegistrationEntries( toolId );
        }
    }
}
