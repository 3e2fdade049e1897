/*
 * A plain Collection<T> of ChangeExclusionConfig items that adds no members.
 */
using System.Collections.ObjectModel;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class ChangeExclusionConfigCollection : Collection<ChangeExclusionConfig>
    {
    }
}
