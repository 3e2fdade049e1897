/*
 * Declares a lookup of server registration entries for a tool id.
 */
using Microsoft.TeamFoundation.Server;

namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public interface IRegistrationFacade
    {
        RegistrationEntry[] GetRegistrationEntries( string toolId );
    }
}
