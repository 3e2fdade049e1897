// Stand-in for the Team Foundation build store and build controller (Microsoft.TeamFoundation.Build.Client):
// builds are rows of builds.xml (see StateFolder.cs). StartBuild records a started build; it runs nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TeamFoundationStandIn;

namespace Microsoft.TeamFoundation.Build.Client
{
    public enum BuildStatus
    {
        InProgress,
        Succeeded,
        Failed,
        Stopped
    }

    public class BuildData
    {
        public string TeamProject;
        public string BuildType;
        public string BuildNumber;
        public BuildStatus BuildStatus;
        public DateTime StartTime;
        public string BuildMachine;
        public string BuildDirectory;
        public string LogLocation;

        internal static BuildData Read(XmlElement element)
        {
            BuildData build = new BuildData();
            build.TeamProject = element.GetAttribute("TeamProject");
            build.BuildType = element.GetAttribute("BuildType");
            build.BuildNumber = element.GetAttribute("BuildNumber");
            build.BuildStatus = (BuildStatus)Enum.Parse(typeof(BuildStatus), element.GetAttribute("Status"));
            build.StartTime = StateFolder.ReadDate(element, "StartTime");
            build.BuildMachine = element.GetAttribute("BuildMachine");
            build.BuildDirectory = element.GetAttribute("BuildDirectory");
            build.LogLocation = element.GetAttribute("LogLocation");
            return build;
        }
    }

    public class BuildStore
    {
        internal const string FileName = "builds.xml";
        internal const string RootName = "Builds";

        /// <summary>The builds of one build type, oldest first.</summary>
        public BuildData[] GetListOfBuilds(string teamProject, string buildType)
        {
            List<BuildData> builds = new List<BuildData>();
            foreach (XmlElement element in StateFolder.Load(FileName, RootName).DocumentElement.SelectNodes("Build"))
            {
                if (element.GetAttribute("TeamProject") == teamProject && element.GetAttribute("BuildType") == buildType)
                {
                    builds.Add(BuildData.Read(element));
                }
            }
            return builds.OrderBy(build => build.StartTime).ToArray();
        }

        /// <summary>The Uri of a build, or null when the team project has no build of that number.</summary>
        public string GetBuildUri(string teamProject, string buildNumber)
        {
            return Find(StateFolder.Load(FileName, RootName), teamProject, buildNumber) == null ? null : MakeUri(teamProject, buildNumber);
        }

        public void UpdateLogLocation(string buildUri, string logLocation)
        {
            XmlDocument document = StateFolder.Load(FileName, RootName);
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Build"))
            {
                if (MakeUri(element.GetAttribute("TeamProject"), element.GetAttribute("BuildNumber")) == buildUri)
                {
                    element.SetAttribute("LogLocation", logLocation);
                    StateFolder.Save(document, FileName);
                    return;
                }
            }
            throw new ArgumentException("No build has the Uri " + buildUri, "buildUri");
        }

        internal static XmlElement Find(XmlDocument document, string teamProject, string buildNumber)
        {
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Build"))
            {
                if (element.GetAttribute("TeamProject") == teamProject && element.GetAttribute("BuildNumber") == buildNumber)
                {
                    return element;
                }
            }
            return null;
        }

        private static string MakeUri(string teamProject, string buildNumber)
        {
            // The Uri is made from the team project and build number, so the Uri of any row can be
            // rebuilt from its attributes, which is how UpdateLogLocation finds the row; the
            // library's build store issues each build's Uri itself.
            return "vstfs:///Build/Build/" + Uri.EscapeDataString(teamProject) + "/" + Uri.EscapeDataString(buildNumber);
        }
    }

    public class BuildController
    {
        /// <summary>
        /// Records a new build of the type, in progress, numbered BuildType_yyyyMMdd.n (n counts that
        /// day's builds of the type), and returns it.
        /// </summary>
        public BuildData StartBuild(string teamProject, string buildType, string buildMachine, string buildDirectory)
        {
            XmlDocument document = StateFolder.Load(BuildStore.FileName, BuildStore.RootName);
            DateTime now = DateTime.Now;
            string prefix = string.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMdd}.", buildType, now);
            int sequence = 1;
            while (BuildStore.Find(document, teamProject, prefix + sequence.ToString(CultureInfo.InvariantCulture)) != null)
            {
                sequence++;
            }

            XmlElement element = StateFolder.Add(document, "Build");
            element.SetAttribute("TeamProject", teamProject);
            element.SetAttribute("BuildType", buildType);
            element.SetAttribute("BuildNumber", prefix + sequence.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("Status", BuildStatus.InProgress.ToString());
            element.SetAttribute("StartTime", StateFolder.WriteDate(now));
            element.SetAttribute("BuildMachine", buildMachine);
            element.SetAttribute("BuildDirectory", buildDirectory);
            StateFolder.Save(document, BuildStore.FileName);
            return BuildData.Read(element);
        }
    }
}
