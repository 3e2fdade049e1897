/*
 * Describes one build that a check-in can trigger: the build type to start, the machine and
 * directory to build in, and folders whose changes alone do not trigger it.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class ContinuousIntegrationBuildConfig
	{
		#region Private Fields

		private string _buildTypeName;
        private string _buildMachine;
        private string _buildDirectory;
		/// <summary>
		/// Created here and exposed only through a getter, so callers fill it in place. An empty
		/// collection makes ShouldBuild start the build on every check-in.
		/// </summary>
		private ChangeExclusionConfigCollection _changeExclusions = new ChangeExclusionConfigCollection();

		#endregion

		#region Public Properties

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

		public ChangeExclusionConfigCollection ChangeExclusions
		{
			get { return _changeExclusions; }
		}
		#endregion
	}
}
