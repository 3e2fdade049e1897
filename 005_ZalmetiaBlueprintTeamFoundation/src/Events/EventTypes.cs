/*
 * String constants for event type names, each equal to its own field name, for passing event types
 * as strings to subscription calls, tags and configuration comparisons.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Events
{
    public class EventTypes
    {
        public const string BranchMovedEvent = "BranchMovedEvent";

        public const string BuildCompletionEvent = "BuildCompletionEvent";

        public const string BuildStatusChangeEvent = "BuildStatusChangeEvent";

        public const string CheckinEvent = "CheckinEvent";

        public const string NodeCreatedEvent = "NodeCreatedEvent";

        public const string NodePropertiesChangedEvent = "NodePropertiesChangedEvent";

        public const string NodeRenamedEvent = "NodeRenamedEvent";

        public const string NodesDeletedEvent = "NodesDeletedEvent";

        public const string ProjectCreatedEvent = "ProjectCreatedEvent";

        public const string ProjectDeletedEvent = "ProjectDeletedEvent";
    }
}
