/*
 * Base class for tests that need server state. Each instance creates its own temporary folder and
 * points the TEAM_FOUNDATION_STANDIN_FOLDER environment variable at it, so the facades that
 * Server() builds read and write their XML files there. Seed writes a file before a call and State
 * reads one afterwards. The variable is process-wide, so test parallelization is switched off for
 * the assembly, which keeps one test from redirecting another's facades.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalmetia.Blueprint.TeamFoundation.Tests
{
    /// <summary>Gives each test an empty stand-in server state folder of its own.</summary>
    public abstract class StandInTest : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tfs-test-" + Guid.NewGuid().ToString("N"));

        protected StandInTest()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("TEAM_FOUNDATION_STANDIN_FOLDER", _folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TEAM_FOUNDATION_STANDIN_FOLDER", null);
            Directory.Delete(_folder, true);
        }

        protected void Seed(string fileName, string xml)
        {
            File.WriteAllText(Path.Combine(_folder, fileName), xml);
        }

        protected string State(string fileName)
        {
            return File.ReadAllText(Path.Combine(_folder, fileName));
        }

        protected static TeamFoundationServerFacade Server()
        {
            return new TeamFoundationServerFacade("http://localhost:8080");
        }

        /// <summary>
        /// Builds a checkin event for team project Alpha: one Changeset artifact without a
        /// ServerItem, then one artifact for each server item. With no items, only the Changeset
        /// artifact is present.
        /// </summary>
        protected static XmlDocument Checkin(string committer, params string[] serverItems)
        {
            var document = new XmlDocument();
            document.LoadXml("<CheckinEvent><Artifacts><Artifact ArtifactType='Changeset' />"
                + string.Concat(serverItems.Select(item => "<Artifact ServerItem='" + item + "' />"))
                + "</Artifacts><TeamProject>Alpha</TeamProject><Committer>" + committer + "</Committer></CheckinEvent>");
            return document;
        }
    }
}
