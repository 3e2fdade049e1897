/*
 * Describes a build to run at a set time: its name, the build type, the machine and directory to
 * build in, and when to build.
 */
using System;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class ScheduledBuildConfig
    {
        #region Private Fields

        private string _name;
        private string _buildTypeName;
        private string _buildMachine;
        private string _buildDirectory;
        /// <summary>
        /// Left unset, this holds DateTime.MinValue, since it is a value type with no initialiser.
        /// </summary>
        private DateTime _timeToBuild;

        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// BuildTypeName, BuildMachine and BuildDirectory mirror the fields of
        /// ContinuousIntegrationBuildConfig.
        /// </summary>
        public string BuildTypeName
        {
            get { return _buildTypeName; }
            set { _buildTypeName = value; }
        }

        public string BuildMachine
        {
            get { return _buildMachine; }
            set { _buildMachine = value; }
        }

        public string BuildDirectory
        {
            get { return _buildDirectory; }
            set { _buildDirectory = value; }
        }

        public DateTime TimeToBuild
        {
            get { return _timeToBuild; }
            set { _timeToBuild = value; }
        }

        #endregion
    }
}
