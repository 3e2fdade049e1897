/*
 * Declares an internal contract to create a work item of a named type in a project, save several
 * work items together, and list project names.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Zalmetia.Blueprint.TeamFoundation.WorkItemTracking
{
    interface IWorkItemStoreFacade
    {
        WorkItem InitialiseWorkItem( string teamProjectName, string workItemType );
        void BatchSave( WorkItem[] workItems );
        string[] GetTeamProjectNames();
    }
}
