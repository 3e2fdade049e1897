// Stand-in for the state of a Team Foundation Server: each service keeps its state in one XML file in
// the folder that the environment variable TEAM_FOUNDATION_STANDIN_FOLDER names (when unset, the folder
// "tfs-standin" under the temporary path). Every call reads the file and every change writes it back,
// so separate processes share the state. A file that does not exist yet is an empty state. To seed
// the state, write the files before the run; dates are written as 2024-03-01T10:00:00.
//
// builds.xml (the build store and the build controller):
//   <Builds>
//     <Build TeamProject="Alpha" BuildType="Alpha.CI" BuildNumber="Alpha.CI_20240301.1" Status="Succeeded"
//            StartTime="2024-03-01T10:00:00" BuildMachine="build01" BuildDirectory="/tmp/builds" LogLocation="" />
//   </Builds>
//   Status is InProgress, Succeeded, Failed or Stopped; BuildMachine, BuildDirectory and LogLocation may be left out.
// events.xml (the event service):
//   <Subscriptions>
//     <Subscription Id="1" Subscriber="DOMAIN\user" EventType="BuildCompletionEvent" ConditionString="..."
//                   Tag="Alpha:BuildCompletionEvent" Address="user@mail.example" DeliveryType="EmailHtml" Schedule="Immediate" />
//   </Subscriptions>
// registration.xml (the registration service):
//   <RegistrationEntries><RegistrationEntry Type="Build" /></RegistrationEntries>
// versioncontrol.xml (version control labels; Item is the server path the label was applied to):
//   <Labels><Label Name="V1.0" Item="$/Alpha/Main" LastModifiedDate="2024-03-01T10:00:00" /></Labels>
// workitems.xml (the work item store: team projects, their work item types, and the saved work items):
//   <WorkItemStore>
//     <Project Name="Alpha"><WorkItemType Name="Bug" /><WorkItemType Name="Task" /></Project>
//     <WorkItem Id="1" Project="Alpha" Type="Bug"><Field Name="Title">Crash on start</Field></WorkItem>
//   </WorkItemStore>
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace TeamFoundationStandIn
{
    public static class StateFolder
    {
        public const string Variable = "TEAM_FOUNDATION_STANDIN_FOLDER";

        public static string Path
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(Variable);
                return string.IsNullOrEmpty(folder) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tfs-standin") : folder;
            }
        }

        /// <summary>Reads a service's state file; a file not written yet is an empty root element.</summary>
        public static XmlDocument Load(string fileName, string rootName)
        {
            XmlDocument document = new XmlDocument();
            string path = System.IO.Path.Combine(Path, fileName);
            if (File.Exists(path))
            {
                document.Load(path);
            }
            else
            {
                document.AppendChild(document.CreateElement(rootName));
            }
            return document;
        }

        public static void Save(XmlDocument document, string fileName)
        {
            Directory.CreateDirectory(Path);
            document.Save(System.IO.Path.Combine(Path, fileName));
        }

        public static XmlElement Add(XmlDocument document, string name)
        {
            return (XmlElement)document.DocumentElement.AppendChild(document.CreateElement(name));
        }

        public static DateTime ReadDate(XmlElement element, string name)
        {
            return DateTime.Parse(element.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        public static string WriteDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        }

        /// <summary>The largest Id attribute among the elements, plus one.</summary>
        public static int NextId(XmlDocument document, string elementName)
        {
            int id = 0;
            foreach (XmlElement element in document.DocumentElement.SelectNodes(elementName))
            {
                id = Math.Max(id, int.Parse(element.GetAttribute("Id"), CultureInfo.InvariantCulture));
            }
            return id + 1;
        }
    }
}
