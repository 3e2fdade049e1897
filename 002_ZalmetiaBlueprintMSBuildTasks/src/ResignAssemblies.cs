using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Zalmetia.Blueprint.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
	/// <summary>
	/// This MSBuild <see cref="Task"/> instance will resign all of the .NET <see cref="Assembly"/> instances
	/// specified in the <see cref="AssemblySearchFilters"/> with the strong name specified in the
	/// <see cref="StrongNameKeyPairPath"/>. The paths to the <see cref="Assembly"/> instances must be wildcarded
	/// strings. Wildcards can be combined with directory paths. For example: <code>bin\Release\Common.*.dll</code>.
	/// </summary>
	public class ResignAssemblies : Task
	{
		/// <summary>
		/// Text constants used to build the SN.exe arguments.
		/// </summary>
		private struct Text
		{
			public const string Quote = "\"";
			public const string ResignArg = "-R";
			public const string Space = " ";
		}
		
		#region Instance of Fields
		
		private ITaskItem[] _assemblySearchFilters;
		private string _strongNameKeyPairPath;
		private string _assemblyDirectoryPath;
		
		#endregion

		#region Instance of Properties
		
		/// <summary>
		/// An array of <see cref="string"/> instances to use to find the .NET <see cref="Assembly"/> instances
		/// to resign.
		/// </summary>
		[Required]
		public ITaskItem[] AssemblySearchFilters
		{
			get
			{
				return _assemblySearchFilters;
			}
			set
			{
				_assemblySearchFilters = value;
			}
		}
		
		/// <summary>
		/// The path of the directory to find the .NET <see cref="Assembly"/> instances to resign in.
		/// </summary>
		[Required]
		public string AssemblyDirectoryPath
		{
			get
			{
				return _assemblyDirectoryPath;
			}
			set
			{
				_assemblyDirectoryPath = value;
			}
		}
		
		/// <summary>
		/// The path to the .snk file to resign the assembly with.
		/// </summary>
		[Required]
		public string StrongNameKeyPairPath
		{
			get
			{
				return _strongNameKeyPairPath;
			}
			set
			{
				_strongNameKeyPairPath = value;
			}
		}
		
		#endregion

		#region Method for Execute Methods

		/// <summary>
		/// The method that defines the <see cref="Task"/> instance execution.
		/// </summary>
		/// <returns></returns>
		public override bool Execute()
		{
			if (AssemblySearchFilters == null || AssemblySearchFilters.Length < 1)
			{
				string error = string.Format(CultureInfo.CurrentCulture, "No Assembly Search Filters" +
					" were supplied so it is not possible to determine which Assemblies to re-sign.");

				Log.LogError(error);

				return false;
			}

			foreach (ITaskItem filterSpec in _assemblySearchFilters)
			{
				string[] assemblyFiles = this.GetFilesForFilter(filterSpec.ItemSpec);

				foreach (string assemblyFile in assemblyFiles)
				{
					if (FileSystem.IsAssembly(assemblyFile))
					{
						string info = string.Format(CultureInfo.CurrentCulture, "Re-signing" +
							" assembly '{0}' with Strong Name Key Pair '{1}'.", assemblyFile,
							this.StrongNameKeyPairPath);
	
						Log.LogMessage(MessageImportance.Low, info);

						StringBuilder pathArguments = new StringBuilder();

						pathArguments.Append(Text.ResignArg);
						pathArguments.Append(Text.Space);
						pathArguments.Append(Text.Quote);
						pathArguments.Append(assemblyFile);
						pathArguments.Append(Text.Quote);
						pathArguments.Append(Text.Space);
						pathArguments.Append(Text.Quote);
						pathArguments.Append(StrongNameKeyPairPath);
						pathArguments.Append(Text.Quote);
	
						this.ExecuteSNDotExe(pathArguments.ToString());
					}
				}
			}

			return !Log.HasLoggedErrors;
		}
		
		#endregion

		#region Instance of Methods for Execute

		/// <summary>
		/// Gets the file paths for the specified file filter.
		/// </summary>
		/// <param name="assemblyFilter">
		/// The file filter or a direct file path of the assembly to resolve the
		/// file paths for.
		/// </param>
		/// <returns>
		/// The file paths that can be found that match the specified file filter.
		/// </returns>
		private string[] GetFilesForFilter(string assemblyFilter)
		{
			// Assume that the search for Assemblies is in the specified directory.
			DirectoryInfo directoryInfo = new DirectoryInfo(this.AssemblyDirectoryPath);

			// Use built-in method to find all of the files that match the filter.
			return System.IO.Directory.GetFiles(directoryInfo.FullName,
				assemblyFilter, SearchOption.TopDirectoryOnly);
		}

		/// <summary>
		/// This method calls the SN.exe utility with the specified path
		/// arguments.
		/// </summary>
		/// <param name="snDotExePathArguments">
		/// The arguments passed into the SN.exe utility.
		/// </param>
		private void ExecuteSNDotExe(string snDotExePathArguments)
		{
			string pathToSNDotExe = DotNetFrameworkSdkTool.GetSNDotExePath();

			Log.LogMessage(pathToSNDotExe + " " + snDotExePathArguments);

			// Set up the process to run SN.exe
			System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(pathToSNDotExe,
				snDotExePathArguments);
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardError = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.UseShellExecute = false;

			// Start the process. Standard error is read alongside standard output, so neither pipe
			// fills and stalls SN.exe.
			using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
			{
				System.Threading.Tasks.Task<string> errorRead = process.StandardError.ReadToEndAsync();
				string standardOutput = process.StandardOutput.ReadToEnd();
				string standardError = errorRead.Result;

				process.WaitForExit();

				System.Console.WriteLine(standardOutput);

				Log.LogMessage(standardOutput);

				if (process.ExitCode != 0)
				{
					System.Console.WriteLine(standardError);

					Log.LogError(standardError);
				}
			}
		}

		#endregion
	}
}
