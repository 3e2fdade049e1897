using Zalmetia.Blueprint.TeamFoundation;
using Zalmetia.Blueprint.TeamFoundation.Build;

using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Net;

using Microsoft.Build;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks.TeamFoundation
{
	/// <summary>
	/// This MSBuild <see cref="Task" /> will generate a global unique Build Number from a Build Store containing Build Numbers that will assist tracking
	/// the release of software within the enterprise.
	/// </summary>
	public class BuildNumberGenerator:
		Task
	{
		#region Constants
		
		private const string _buildComponentOfVersionNumberDateFormat = "MMdd";
		private const string _buildComponentOfBuildNumberDayNumberFormat = "000";
		private const string _defaultBuildLabelSeparator = "-";
		private const string _versionRegEx = "[0-9]{1,}.[0-9]{1,}.[0-9]{1,}.[0-9]{1,}$";
		
		#endregion
		
		#region Instance of Fields
		
		private string _teamFoundationServerName;
		private string _teamProjectName;
		private ITaskItem[] _buildTypeNames;
		private int _maxNumberOfBuildNumbersToSearch;
	
		private string _previousBuildNumber;
		private string _previousVersionNumber;
		private string _previousBuildLabel;
		private string _newBuildNumber;
		private string _newVersionNumber;
		private string _buildLabelPrefix;
		private string _buildLabelSeparator = _defaultBuildLabelSeparator;
		private int _initialMajorBuildNumber;
		private int _initialMinorBuildNumber;
		private string _username;
		private string _password;
		private string _domain;
		private string _newBuildLabel;
		
		#endregion
		
		# region Instance of Properties
		
		/// <summary>
		/// The TFS Server to connect to.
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

		/// <summary>
		/// The TFS Project for the Build Number to be generated for.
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
		/// The TFS Build Types to be used to generate Build Number.
		/// </summary>
		[Required]
		public ITaskItem[] BuildTypeNames
		{
			get
			{
				return _buildTypeNames;
			}
			set
			{
				_buildTypeNames = value;
			}
		}

		/// <summary>
		/// The maximum number of Build Numbers to use to generate the Build Number.
		/// </summary>
		[Required]
		public int MaxNumberOfBuildNumbersToSearch
		{
			get
			{
				return _maxNumberOfBuildNumbersToSearch;
			}
			set
			{
				_maxNumberOfBuildNumbersToSearch = value;
			}
		}
		
		/// <summary>
		/// The prefix of the Build Label for which Build Numbers will be search for and eventually generate
		/// a new Build Number from.
		/// </summary>
		[Required]
		public string BuildLabelPrefix
		{
			get
			{
				return _buildLabelPrefix;
			}
			set
			{
				_buildLabelPrefix = value;
			}
		}

		/// <summary>
		/// The initial Build Major number to use when starting a new sequence of Build Numbers.
		/// </summary>
		public int InitialMajorBuildNumber
		{
			get
			{
				return _initialMajorBuildNumber;
			}
			set
			{
				_initialMajorBuildNumber = value;
			}
		}

		/// <summary>
		/// The initial Build Minor number to use when starting a new sequence of Build Numbers.
		/// </summary>
		public int InitialMinorBuildNumber
		{
			get
			{
				return _initialMinorBuildNumber;
			}
			set
			{
				_initialMinorBuildNumber = value;
			}
		}
		
		/// <summary>
		/// The character string that will form the separator between the prefix and build numbers for the Build Label.
		/// </summary>
		public string BuildLabelSeparator
		{
			get
			{
				return _buildLabelSeparator;
			}
			set
			{
				_buildLabelSeparator = value;
			}
		}

		/// <summary>
		/// The Username to use to authenticate the TFS Server.
		/// </summary>
		public string Username
		{
			get
			{
				return _username;
			}
			set
			{
				_username = value;
			}
		}

		/// <summary>
		/// The Password to use to authenticate the TFS Server.
		/// </summary>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}

		/// <summary>
		/// The Domain to use to authenticate the TFS Server.
		/// </summary>
		public string Domain
		{
			get
			{
				return _domain;
			}
			set
			{
				_domain = value;
			}
		}

		/// <summary>
		/// The most recent Build Number found in the Build Store.
		/// </summary>
		[Output]
		public string PreviousBuildNumber
		{
			get
			{
				return _previousBuildNumber;
			}
			set
			{
				_previousBuildNumber = value;
			}
		}
	
		/// <summary>
		/// The Version Number portion of the most recent Build Number found in the Build Store.
		/// </summary>
		[Output]
		public string PreviousVersionNumber
		{
			get
			{
				return _previousVersionNumber;
			}
			set
			{
				_previousVersionNumber = value;
			}
		}

		/// <summary>
		/// The most recent Build Label found in the Build Store.
		/// </summary>
		[Output]
		public string PreviousBuildLabel
		{
			get
			{
				return _previousBuildLabel;
			}
			set
			{
				_previousBuildLabel = value;
			}
		}
	
		/// <summary>
		/// The new globally unique Build Number.
		/// </summary>
		[Output]
		public string NewBuildNumber
		{
			get
			{
				return _newBuildNumber;
			}
			set
			{
				_newBuildNumber = value;
			}
		}
	
		/// <summary>
		/// The Version Number portion of the new Build Number.
		/// </summary>
		[Output]
		public string NewVersionNumber
		{
			get
			{
				return _newVersionNumber;
			}
			set
			{
				_newVersionNumber = value;
			}
		}
	
		/// <summary>
		/// The new Build Label.
		/// </summary>
		[Output]
		public string NewBuildLabel
		{
			get
			{
				return _newBuildLabel;
			}
			set
			{
				_newBuildLabel = value;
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
			string[] buildNumbers = null;
			string[] buildTypeNames = new string[this._buildTypeNames.Length];

			for (int i = 0; i < this._buildTypeNames.Length; i++)
			{
				buildTypeNames[i] = this._buildTypeNames[i].ItemSpec;
			}

			if (!string.IsNullOrEmpty(this.Username) || !string.IsNullOrEmpty(this.Password) || !string.IsNullOrEmpty(this.Domain))
			{
				System.Net.ICredentials credentials = new System.Net.NetworkCredential(
					this.Username, this.Password, this.Domain);

				using (TeamFoundationServerFacade tfsFacade = new TeamFoundationServerFacade(
					this._teamFoundationServerName, credentials))
				{
					BuildStoreFacade buildStoreFacade = new BuildStoreFacade(tfsFacade);

					buildNumbers = buildStoreFacade.GetMostRecentBuildNumbers(this._teamProjectName, buildTypeNames, this._maxNumberOfBuildNumbersToSearch);
				}
			}
			else
			{
				using (TeamFoundationServerFacade tfsFacade = new TeamFoundationServerFacade(this._teamFoundationServerName))
				{
					BuildStoreFacade buildStoreFacade = new BuildStoreFacade(tfsFacade);

					buildNumbers = buildStoreFacade.GetMostRecentBuildNumbers(this._teamProjectName, buildTypeNames, this._maxNumberOfBuildNumbersToSearch);
				}
			}

			this._previousBuildLabel = this.FindLatestBuildLabel(buildNumbers);
	
			if (string.IsNullOrEmpty(this._previousBuildLabel))
			{
				string message = string.Format(CultureInfo.CurrentCulture, "No Build Number with the prefix," + 
					" separator and version-type form-factor could be found in the most recent {0} Build Numbers from" +
					" the Build Store.", this._maxNumberOfBuildNumbersToSearch);
						
				base.Log.LogMessage(message);

				this._previousBuildNumber = null;
				this._previousVersionNumber = null;
				this._newBuildNumber = BuildNumberGenerator.GetFirstBuildNumber(this.InitialMajorBuildNumber, this.InitialMinorBuildNumber);
			}
			else
			{
				this._previousBuildNumber = BuildNumberGenerator.GetBuildNumberFromBuildLabel(this._previousBuildLabel);
				this._previousVersionNumber = BuildNumberGenerator.GetBuildVersionFromBuildNumber(this._previousBuildNumber);
				this._newBuildNumber = BuildNumberGenerator.GenerateNewBuildNumberFromPrevious(this.PreviousBuildNumber);
			}

			this._newVersionNumber = BuildNumberGenerator.GetBuildVersionFromBuildNumber(this.NewBuildNumber);
			this._newBuildLabel = BuildNumberGenerator.GenerateBuildLabel(this.BuildLabelPrefix, this.BuildLabelSeparator, this.NewBuildNumber);

			string previousBuildLabelMessage = string.Format(CultureInfo.CurrentCulture, "The previous" +
				" Build Label is '{0}'.", this.PreviousBuildLabel);

			base.Log.LogMessage(previousBuildLabelMessage);

			string buildLabelMessage = string.Format(CultureInfo.CurrentCulture, "The Build Label is" +
				" '{0}'.", this.NewBuildLabel);

			base.Log.LogMessage(buildLabelMessage);

			string previousBuildNumberMessage = string.Format(CultureInfo.CurrentCulture, "The previous" + 
				" Build Number is '{0}'.", this.PreviousBuildNumber);

			base.Log.LogMessage(previousBuildNumberMessage);

			string buildNumberMessage = string.Format(CultureInfo.CurrentCulture, "The new Build Number is" +
				" '{0}'.", this.NewBuildNumber);

			base.Log.LogMessage(buildNumberMessage);

			string previousVersionMessage = string.Format(CultureInfo.CurrentCulture, "The previous" +
				" Version Number is '{0}'.", this.PreviousVersionNumber);

			base.Log.LogMessage(previousVersionMessage);

			string versionMessage = string.Format(CultureInfo.CurrentCulture, "The new Version Number is" +
				" '{0}'.", this.NewVersionNumber);

			base.Log.LogMessage(versionMessage);
			
			return true;
		}
		
		#endregion
		
		#region Instance of Methods for Execute
		
		/// <summary>
		/// This method will find the most recently generated Build Label from the <see cref="buildNumbers"/>
		/// parameter.
		/// </summary>
		/// <param name="buildNumbers">The list of Build Numbers to find the most recently generated Build
		/// Label from.</param>
		/// <returns>The matching Build Label regular expression match, or <c>null</c> when no match found.</returns>
		private string FindLatestBuildLabel(string[] buildNumbers)
		{
			string buildLabel = null;
			string regEx = string.Format(CultureInfo.CurrentCulture, "^{0}{1}{2}",
				Regex.Escape(this.BuildLabelPrefix), Regex.Escape(this.BuildLabelSeparator), BuildNumberGenerator._versionRegEx);

			foreach (string buildNumber in buildNumbers)
			{
				string resultMessage = string.Format(CultureInfo.CurrentCulture, "Examining Build" +
					" Number '{0}'.", buildNumber);
					
				base.Log.LogMessage(resultMessage);

				buildLabel = Regex.Match(buildNumber, regEx).Value;

				if (!string.IsNullOrEmpty(buildLabel))
				{
					resultMessage = string.Format(CultureInfo.CurrentCulture, "Build Number '{0}'" +
						" matches form factor.", buildNumber);

					base.Log.LogMessage(resultMessage);

					break;
				}
			}
				
			return buildLabel;
		}

		/// <summary>
		/// This method will return the first Build Number in a new Build Number sequence based on the specified
		/// <see cref="initialMinorBuildNumber"/> and <see cref="initialMajorBuildNumber"/>.
		/// </summary>
		/// <param name="initialMajorVersion">
		/// The initial Build Major Version used to start a new Build Number sequence.
		/// </param>
		/// <param name="initialMinorVersion">
		/// The initial Build Minor Version used to start a new Build Number sequence.
		/// </param>
		/// <returns>
		/// The first Build Number in a new Build Number sequence.
		/// </returns>
		private static string GetFirstBuildNumber(int initialMajorVersion, int initialMinorVersion)
		{
			return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", 
				initialMajorVersion,
				initialMinorVersion,
				BuildNumberGenerator.GetBuildComponentOfVersionNumberFromDate(DateTime.Now),
				"0");
		}

		/// <summary>
		/// This method will generate the new Build Number for this instance.
		/// </summary>
		/// <param name="previousBuildNumber">
		/// The Build Number to use to generate the new Build Number.
		/// </param>
		/// <returns>
		/// The new Build Number.
		/// </returns>
		private static string GenerateNewBuildNumberFromPrevious(string previousBuildNumber)
		{
			// First of all get the current date.
			DateTime date = System.DateTime.Now;
			string[] versionComponents = previousBuildNumber.Split('.');
			int majorComponent = BuildNumberGenerator.ParseVersionComponent(versionComponents[0]);
			int minorComponent = BuildNumberGenerator.ParseVersionComponent(versionComponents[1]);
			int buildComponentOfVersionNumber = BuildNumberGenerator.ParseVersionComponent(versionComponents[2]);
			int revisionComponent = BuildNumberGenerator.ParseVersionComponent(versionComponents[3]);

			// So now we can see if the date in the Build Number matches the current date.
			int buildComponentOfVersionNumberFromDate = int.Parse(BuildNumberGenerator.GetBuildComponentOfVersionNumberFromDate(date), CultureInfo.CurrentCulture);

			if (buildComponentOfVersionNumber == buildComponentOfVersionNumberFromDate)
			{
				// The dates match so we can increment the last bit of the Build Number.
				revisionComponent++;
			}
			else
			{
				// The dates don't match so we need to reset the last bit of the build number.
				revisionComponent = 0;
			}

			return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}",
				majorComponent,
				minorComponent,
				buildComponentOfVersionNumberFromDate,
				revisionComponent);
		}

		/// <summary>
		/// This method will extract the Build Number component from the specified Build Label.
		/// </summary>
		/// <param name="buildLabel">
		/// The Build Label to extract the Build Number component from.
		/// </param>
		/// <returns>
		/// The Build Number component of the Build Label.
		/// </returns>
		private static string GetBuildNumberFromBuildLabel(string buildLabel)
		{
			return Regex.Match(buildLabel, BuildNumberGenerator._versionRegEx).Value;
		}

		/// <summary>
		/// This method will extract the Version Number component from the specified Build Number.
		/// </summary>
		/// <param name="buildNumber">
		/// The Build Number to extract the Version Number component from.
		/// </param>
		/// <returns>
		/// The Version Number component of the Build Number.
		/// </returns>
		private static string GetBuildVersionFromBuildNumber(string buildNumber)
		{
			string[] versionComponents = buildNumber.Split('.');
			int majorComponent = BuildNumberGenerator.ParseVersionComponent(versionComponents[0]);
			int minorComponent = BuildNumberGenerator.ParseVersionComponent(versionComponents[1]);
			int buildComponentOfVersionNumber = BuildNumberGenerator.ParseVersionComponent(versionComponents[2]);
			int revisionComponent = BuildNumberGenerator.ParseVersionComponent(versionComponents[3]);

			string version;
			string fullYear;
			string yearOfDecade;
			int year;
			int monthOfYear;
			int dayOfMonth;
			DateTime date;
			string dayOfYear;

			// Five digits, so a year of the decade of 0 keeps its place.
			version = buildComponentOfVersionNumber.ToString("00000", CultureInfo.CurrentCulture);

			// The full year is the current decade followed by the first digit of the version component.
			fullYear = DateTime.Now.Year.ToString(CultureInfo.CurrentCulture).Substring(0, 3) +
				version.Substring(0, 1);

			// The year of the decade is the first digit of the version component.
			yearOfDecade = version.Substring(0, 1);

			// Parse out the full year.
			year = int.Parse(fullYear, CultureInfo.CurrentCulture);

			// Parse out the month of year.
			monthOfYear = int.Parse(version.Substring(1, 2), CultureInfo.CurrentCulture);

			// Parse out the day of month.
			dayOfMonth = int.Parse(version.Substring(3, 2), CultureInfo.CurrentCulture);

			// Create the date form here.
			date = new DateTime(year, monthOfYear, dayOfMonth);

			// Get the day of the year which is the next part of the Build Label.
			dayOfYear = date.DayOfYear.ToString(BuildNumberGenerator._buildComponentOfBuildNumberDayNumberFormat,
				CultureInfo.CurrentCulture);

			version = yearOfDecade + dayOfYear;

			return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}",
				majorComponent,
				minorComponent,
				version,
				revisionComponent);
		}

		/// <summary>
		/// This method will generate the Build Label from the specified Build Label prefix, separator
		/// and Build Number.
		/// </summary>
		/// <param name="buildLabelPrefix">
		/// The Build Label Prefix that will form the first component of the Build Label.
		/// </param>
		/// <param name="buildLabelSeparator">
		/// The Build Label Separator that will be placed between the Build Label Prefix and the
		/// Build Number.
		/// </param>
		/// <param name="buildNumber">
		/// The Build Number that will form the last part of the Build Label.
		/// </param>
		/// <returns>
		/// The Build Label made up of the Build Label Prefix, Separator and Build Number.
		/// </returns>
		/// <remarks>
		/// This method does not check whether or not the arguments specified are valid.
		/// </remarks>
		private static string GenerateBuildLabel(string buildLabelPrefix, string buildLabelSeparator,
			string buildNumber)
		{
			return buildLabelPrefix + buildLabelSeparator + buildNumber;
		}

		/// <summary>
		/// This method will parse the specified <see cref="String"/> instance into an <see cref="System.Int32">Int32</see> instance
		/// that represents the version component of the Build Number.
		/// </summary>
		/// <param name="versionComponent">
		/// The <see cref="String"/> instance to parse the <see cref="System.Int32">Int32</see> from.
		/// </param>
		/// <returns>
		/// The <see cref="System.Int32">Int32</see> instance that represents the <see cref="System.String">String</see> instance
		/// specified.
		/// </returns>
		/// <exception cref="BlueprintException">
		/// This exception will be thrown when the <see cref="String"/> instance cannot be converted into an
		/// <see cref="System.Int32">Int32</see> instance.
		/// </exception>
		private static int ParseVersionComponent(string versionComponent)
		{
			try
			{
				return int.Parse(versionComponent, CultureInfo.CurrentCulture);
			}
			catch (FormatException ex)
			{
				string msg = string.Format(CultureInfo.CurrentCulture, "Error parsing the version" +
					" component '{0}'.", versionComponent);

				throw new BlueprintException(msg, ex);
			}
		}

		/// <summary>
		/// This method will extract the version component from the specified date: one digit for the
		/// year of the decade, then the month and the day (MMdd).
		/// </summary>
		/// <param name="date">
		/// The <see cref="DateTime"/> instance to extract the version component from.
		/// </param>
		/// <returns>
		/// The version component from the specified date.
		/// </returns>
		private static string GetBuildComponentOfVersionNumberFromDate(DateTime date)
		{
			return (date.Year % 10).ToString(CultureInfo.CurrentCulture) + date.ToString(BuildNumberGenerator._buildComponentOfVersionNumberDateFormat, CultureInfo.CurrentCulture);
		}

		#endregion
	}
}
