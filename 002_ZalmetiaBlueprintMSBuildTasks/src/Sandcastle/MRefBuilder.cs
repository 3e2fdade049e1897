using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks.Sandcastle
{
	/// <summary>
	/// This MSBuild <see cref="Task"/> instance will execute the MRefBuilder.exe tool with the specified
	/// arguments.
	/// </summary>
	public class MRefBuilder : Task
	{
		#region Instance of Fields

		private string _mRefBuilderPath;
		private string _outputXmlFilePath;
		private ITaskItem[] _assemblyPaths;

		#endregion

		#region Instance of Properties
		
		/// <summary>
		/// The path to the MRefBuilder.exe program.
		/// </summary>
		[Required]
		public string MRefBuilderPath
		{
			get
			{
				return _mRefBuilderPath;
			}
			set
			{
				_mRefBuilderPath = value;
			}
		}
		
		/// <summary>
		/// The output XML file that will be created but the MRefBuilder.exe program.
		/// </summary>
		[Required]
		public string OutputXmlFilePath
		{
			get
			{
				return _outputXmlFilePath;
			}
			set
			{
				_outputXmlFilePath = value;
			}
		}
		
		/// <summary>
		/// The list of files to process.
		/// </summary>
		/// <remarks>
		/// The items can be wildcard expressions, e.g. *.dll
		/// </remarks>
		[Required]
		public ITaskItem[] AssemblyPaths
		{
			get
			{
				return _assemblyPaths;
			}
			set
			{
				_assemblyPaths = value;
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
			if (_assemblyPaths.Length < 1)
			{
				Log.LogError("No Items were provided.");

				// Stop the build.
				return false;
			}
			else
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(this.MRefBuilderPath, this.CreateArgs());
				startInfo.CreateNoWindow = true;
				startInfo.RedirectStandardError = true;
				startInfo.RedirectStandardOutput = true;
				startInfo.UseShellExecute = false;

				// Standard error is read alongside standard output, so neither pipe fills and stalls
				// the tool.
				using (Process process = System.Diagnostics.Process.Start(startInfo))
				{
					System.Threading.Tasks.Task<string> errorRead = process.StandardError.ReadToEndAsync();
					Console.WriteLine(process.StandardOutput.ReadToEnd());

					process.WaitForExit();

					if(process.ExitCode != 0)
					{
						string errorOutput = errorRead.Result;
						Console.WriteLine(errorOutput);
						Log.LogError(errorOutput);
						return false;
					}
				}
			}

			return true;
		}
		
		#endregion

		#region Instance of Methods for Execute
		
		private string CreateArgs()
		{
			StringBuilder args = new StringBuilder();

			foreach(ITaskItem item in _assemblyPaths)
			{
				args.Append("\"" + item.ItemSpec + "\" ");
			}

			args.AppendFormat(CultureInfo.CurrentCulture, "/out:\"{0}\"", _outputXmlFilePath);

			return args.ToString();
		}
		
		#endregion
	}
}
