using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Zalmetia.Blueprint.TeamFoundation.WorkItemTracking
{
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class WorkItemStoreFacade : IWorkItemStoreFacade
    {
        private readonly WorkItemStore _workItemStore;
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        public WorkItemStoreFacade( ITeamFoundationServerFacade teamFoundationServerFacade )
        {
            if ( teamFoundationServerFacade == null )
            {
                throw new ArgumentNullException( "teamFoundationServerFacade" );
            }
            _workItemStore = teamFoundationServerFacade.GetService<WorkItemStore>();
        }

        public WorkItem InitialiseWorkItem( string teamProjectName, string workItemType )
        {
            var workItemTypes = _workItemStore.Projects[teamProjectName].WorkItemTypes;
            var workItemTypeToCreate = workItemTypes[workItemType];
            return new WorkItem( workItemTypeToCreate );
        }

        public void BatchSave( WorkItem[] workItems )
        {
            _workItemStore.BatchSave( workItems );
        }

        public string [] GetTeamProjectNames()
        {
            var teamProjects = new ArrayList( _workItemStore.Projects.Count );
            foreach ( Project teamProject in _workItemStore.Projects )
            {
                teamProjects.Add(teamProject.Name);
            }

            return (string[])teamProjects.ToArray(typeof(string));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if ( ReferenceEquals( resourceMan, null ) )
                {
                    resourceMan = new ResourceManager( "Zalmetia.Blueprint.TeamFoundation.WorkItemTracking.WorkItemStoreFacade", typeof(WorkItemStoreFacade).Assembly );
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ParameterMayNotBeNull
        {
            get
            {
                return ResourceManager.GetString( "ParameterMayNotBeNull", resourceCulture );
            }
        }
    }
}
