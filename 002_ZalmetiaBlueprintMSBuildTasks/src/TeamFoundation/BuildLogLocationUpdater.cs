using Zalmetia.Blueprint.TeamFoundation;
using Zalmetia.Blueprint.TeamFoundation.Build;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks.TeamFoundation
{
	/// <summary>
	/// Type to update the log location for the specified Build (specified by <see cref="TeamProjectName"/> and
	/// <see cref="BuildNumber"/>).
	/// </summary>
	public class BuildLogLocationUpdater:
		Task
	{
		#region Instance of Fields

		private string _teamFoundationServerName;
		private string _teamProjectName;
		private string _buildNumber;
		private string _logLocation;

		#endregion

		#region Instance of Properties
		
		/// <summary>
		/// The path to the Build log.
		/// </summary>
		[Required]
		public string LogLocation
		{
			get
			{
				return _logLocation;
			}
			set
			{
				_logLocation = value;
			}
		}
		
		/// <summary>
		/// The number of the Build to update the log for.
		/// </summary>
		[Required]
		public string BuildNumber
		{
			get
			{
				return _buildNumber;
			}
			set
			{
				_buildNumber = value;
			}
		}
		
		/// <summary>
		/// The name of the Team Project to update the log for.
		/// </summary>
		[Required]
		public string TeamProjectName
		{
			get
			{
				return _teamProjectName;
			}
			set
			{
				_teamProjectName = value;
			}
		}
		
		/// <summary>
		/// The name of the Team Foundation Server.
		/// </summary>
		[Required]
		public string TeamFoundationServerName
		{
			get
			{
				return _teamFoundationServerName;
			}
			set
			{
				_teamFoundationServerName = value;
			}
		}
		
		#endregion
		
		#region Methods for Execute Methods
		
		/// <summary>
		/// The method that defines the <see cref="Task"/> instance execution.
		/// </summary>
		/// <returns></returns>
		public override bool Execute()
		{
			using (TeamFoundationServerFacade tfsFacade = new TeamFoundationServerFacade(this.TeamFoundationServerName))
			{
				BuildStoreFacade buildStoreFacade = new BuildStoreFacade(tfsFacade);

				buildStoreFacade.UpdateBuildLogLocation(this.TeamProjectName, this.BuildNumber, this.LogLocation);
			}

			return true;
		}

		#endregion
	}
}
