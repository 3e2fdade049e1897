using Zalmetia.Blueprint.SqlServer;
using Microsoft.Build.Utilities;
using System.IO;

namespace Zalmetia.Blueprint.MSBuild.Tasks.SqlServer2005
{
	/// <summary>
	/// This type provides the MSBuild task to perform SQLXML Bulk Load.
	/// </summary>
	public class SqlXmlBulkLoad:
		Task
	{
		/// <summary>
		/// The database connection string.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}
		
		/// <summary>
		/// The path to the schema mapping file.
		/// </summary>
		public string MappingSchemaFilePath
		{
			get
			{
				return _mappingSchemaFilePath;
			}
			set
			{
				_mappingSchemaFilePath = value;
			}
		}
		
		/// <summary>
		/// The path to the XML file.
		/// </summary>
		public string XmlFilePath
		{
			get
			{
				return _xmlFilePath;
			}
			set
			{
				_xmlFilePath = value;
			}
		}
		
		#region ITask Implementation Methods
		
		/// <summary>
		/// Executes the task.
		/// </summary>
		/// <returns><c>true</c> when successful.</returns>
		public override bool Execute()
		{
			if (!File.Exists(_mappingSchemaFilePath))
			{
				Log.LogError("The mapping Schema '{0}' was not a valid path.", _mappingSchemaFilePath);
	
				// Stop the build.
				return false;
			}
	
			if (!File.Exists(_xmlFilePath))
			{
				Log.LogError("The XML data file '{0}' was not a valid path.", _xmlFilePath);
	
				// Stop the build.
				return false;
			}

			Log.LogMessage("SQLXML Bulk Load.");
			Log.LogMessage("Mapping Schemas path is '{0}'.", _mappingSchemaFilePath);
			Log.LogMessage("XML data file path is '{0}'.", _xmlFilePath);
	
			Log.LogMessage("Performing SQLXML Bulk Load...");

			SqlXml sqlXml = new SqlXml(_connectionString);

			sqlXml.BulkLoad(_mappingSchemaFilePath, _xmlFilePath);
			
			Log.LogMessage("...SQLXML Bulk Load complete.");
			
			return true;
		}
		
		#endregion
		
		#region Instance Fields
		
		private string _connectionString;
		private string _mappingSchemaFilePath;
		private string _xmlFilePath;
		
		#endregion
	}
}
