/*
 * Holds the settings of one SQLXML receive location, read from its configuration property bag.
 * LocationConfiguration fills every instance field from the Config XML and converts the polling
 * interval to milliseconds; the receiver then reads the values through the getters. The
 * constructor sets nothing, so until LocationConfiguration runs the fields keep their defaults.
 */
namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System;
	using System.Xml;

	using Microsoft.BizTalk.Streaming;
	using Microsoft.BizTalk.Component.Interop;
	using Microsoft.BizTalk.Message.Interop;

	using Microsoft.Samples.BizTalk.Adapter.Common;

	/// <summary>
	///    This class exposes all the properties that can be configured on a SQLXML Receive Port.
	/// </summary>
	[CLSCompliant(false)]
	public class SqlXmlReceiveProperties : ConfigProperties
	{
		/// <summary>
		/// Upper limit of messages per SubmitBatch call, shared by all receive locations. Each
		/// message re-runs the same query, which takes nothing out of the store, so a second
		/// message in a poll would only repeat the first.
		/// </summary>
		private static int batchSize = 1;
		private bool isTwoWay;
		private string databaseConnectionString;
		private string rootTag;
		private string commandType;
		private string mappingSchemaPath;
		private string namespaces;
		/// <summary>
		/// Defaults to 5; after LocationConfiguration it holds milliseconds.
		/// </summary>
		private int pollingInterval = 5;
		private string xpath;

		/// <summary>
		/// The url is not used.
		/// </summary>
		public SqlXmlReceiveProperties(string url) {}

		public static int BatchSize
		{
			get
			{
				return batchSize;
			}
		}

		public bool IsTwoWay
		{
			get
			{
				return isTwoWay;
			}
		}

		public string DatabaseConnectionString
		{
			get { return databaseConnectionString; }
		}

		public string RootTag
		{
			get { return rootTag; }
		}

		public string CommandType
		{
			get { return commandType; }
		}

		public string MappingSchemaPath
		{
			get { return mappingSchemaPath; }
		}

		public string Namespaces
		{
			get { return namespaces; }
		}

		public string Xpath
		{
			get { return xpath; }
		}

		public int PollingInterval
		{
			get { return pollingInterval; }
		}

		public static void HandlerConfiguration(XmlDocument configDOM)
		{

		}

		[CLSCompliant(false)]
		public static void HandlerConfiguration(IPropertyBag config, IPropertyBag bizTalkConfig)
		{
			// Handler settings are extracted but not stored; nothing from them reaches the
			// location fields.
			ConfigProperties.ExtractConfigDomImpl(config, true);
		}

		[CLSCompliant(false)]
		public void LocationConfiguration(IPropertyBag config, IPropertyBag bizTalkConfig)
		{
			XmlDocument configEntries = ConfigProperties.ExtractConfigDomImpl(config, true);

			databaseConnectionString = ConfigProperties.Extract(configEntries, "/Config/databaseConnectionString", string.Empty);
			rootTag = ConfigProperties.Extract(configEntries, "/Config/rootTag", string.Empty);
			commandType = ConfigProperties.Extract(configEntries, "/Config/commandType", string.Empty);
			mappingSchemaPath = ConfigProperties.Extract(configEntries, "/Config/mappingSchemaPath", string.Empty);
			// Raw count in the configured unit; it is replaced by the millisecond value further
			// down.
			pollingInterval = ConfigProperties.ExtractInt(configEntries, "/Config/pollingInterval");
			namespaces = ConfigProperties.Extract(configEntries, "/Config/namespaces", string.Empty);
			xpath = ConfigProperties.Extract(configEntries, "/Config/xpath", string.Empty);

			// Units match case-insensitively, and an unknown unit keeps factor 1, so the count is
			// taken as milliseconds. The pollingIntervalUnit element must exist, since its
			// InnerText is read without a null check.
			int pollingFactor = 1;
			System.Xml.XmlNode pollingUnit = configEntries.SelectSingleNode("Config/pollingIntervalUnit");
			switch (pollingUnit.InnerText.ToLower())
			{
				case "milliseconds":
					pollingFactor = 1;
					break;

				case "seconds":
					pollingFactor = 1000;
					break;

				case "minutes":
					pollingFactor = 60 * 1000;
					break;
			}					 
			System.Xml.XmlNode pollingIntervalElement = configEntries.SelectSingleNode("Config/pollingInterval");
			// Example: interval 5 with unit seconds gives 5 * 1000 = 5000 ms, and with unit
			// minutes gives 300000 ms.
			int interval = System.Int32.Parse(pollingIntervalElement.InnerText);
			pollingInterval = pollingFactor * interval;	// in milli secs

			object val = null;
			// isTwoWay changes only when the BizTalk config holds TwoWayReceivePort; otherwise it
			// keeps its earlier value.
			bizTalkConfig.Read("TwoWayReceivePort", out val, 0);
			if( null != val )
				isTwoWay = (bool)val;
		}

	}
}
