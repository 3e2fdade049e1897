/*
 * Ordered list of team projects that GetTeamProject searches by Name.
 */
using System.Collections.ObjectModel;
using Zalmetia.Blueprint.TeamFoundation.Configuration.ConfigSection;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class TeamProjectConfigCollection : Collection<TeamProjectConfig>
    {
    }
}
