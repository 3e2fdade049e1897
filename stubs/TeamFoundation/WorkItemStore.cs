// Stand-in for the Team Foundation work item store (Microsoft.TeamFoundation.WorkItemTracking.Client):
// team projects, their work item types and the saved work items are kept in workitems.xml (see StateFolder.cs).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using TeamFoundationStandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        internal const string FileName = "workitems.xml";
        internal const string RootName = "WorkItemStore";

        /// <summary>The team projects, read from the state when asked for.</summary>
        public ProjectCollection Projects
        {
            get
            {
                ProjectCollection projects = new ProjectCollection();
                foreach (XmlElement element in StateFolder.Load(FileName, RootName).DocumentElement.SelectNodes("Project"))
                {
                    projects.Add(new Project(element));
                }
                return projects;
            }
        }

        /// <summary>Appends the work items to the state, giving each a new Id.</summary>
        public void BatchSave(WorkItem[] workItems)
        {
            XmlDocument document = StateFolder.Load(FileName, RootName);
            int id = StateFolder.NextId(document, "WorkItem");
            foreach (WorkItem workItem in workItems)
            {
                XmlElement element = StateFolder.Add(document, "WorkItem");
                element.SetAttribute("Id", id.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute("Project", workItem.Type.Project.Name);
                element.SetAttribute("Type", workItem.Type.Name);
                foreach (KeyValuePair<string, string> field in workItem.Fields)
                {
                    XmlElement fieldElement = (XmlElement)element.AppendChild(document.CreateElement("Field"));
                    fieldElement.SetAttribute("Name", field.Key);
                    fieldElement.InnerText = field.Value;
                }
                workItem.Id = id++;
            }
            StateFolder.Save(document, FileName);
        }
    }

    public class ProjectCollection : IEnumerable
    {
        private readonly List<Project> _projects = new List<Project>();

        public int Count
        {
            get { return _projects.Count; }
        }

        public Project this[string name]
        {
            get
            {
                Project project = _projects.Find(item => item.Name == name);
                if (project == null)
                {
                    throw new KeyNotFoundException("No team project is named " + name);
                }
                return project;
            }
        }

        internal void Add(Project project)
        {
            _projects.Add(project);
        }

        public IEnumerator GetEnumerator()
        {
            return _projects.GetEnumerator();
        }
    }

    public class Project
    {
        private readonly string _name;
        private readonly WorkItemTypeCollection _workItemTypes = new WorkItemTypeCollection();

        internal Project(XmlElement element)
        {
            _name = element.GetAttribute("Name");
            foreach (XmlElement type in element.SelectNodes("WorkItemType"))
            {
                _workItemTypes.Add(new WorkItemType(this, type.GetAttribute("Name")));
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public WorkItemTypeCollection WorkItemTypes
        {
            get { return _workItemTypes; }
        }
    }

    public class WorkItemTypeCollection
    {
        private readonly List<WorkItemType> _types = new List<WorkItemType>();

        public WorkItemType this[string name]
        {
            get
            {
                WorkItemType type = _types.Find(item => item.Name == name);
                if (type == null)
                {
                    throw new KeyNotFoundException("No work item type is named " + name);
                }
                return type;
            }
        }

        internal void Add(WorkItemType type)
        {
            _types.Add(type);
        }
    }

    public class WorkItemType
    {
        internal WorkItemType(Project project, string name)
        {
            Project = project;
            Name = name;
        }

        public Project Project { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>A new work item of a type; its fields are named values, and it has an Id once saved.</summary>
    public class WorkItem
    {
        internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        public WorkItem(WorkItemType type)
        {
            Type = type;
        }

        public WorkItemType Type { get; private set; }

        public int Id { get; internal set; }

        public string this[string name]
        {
            // Any name can be set here, and reading a name never set throws KeyNotFoundException;
            // the library's work item checks names against its type's field definitions, so an
            // undefined name throws even when written.
            get { return Fields[name]; }
            set { Fields[name] = value; }
        }
    }
}
