namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System;
	using System.Xml;

	using Microsoft.BizTalk.Component.Interop;
	using Microsoft.BizTalk.Message.Interop;
	using Microsoft.Samples.BizTalk.Adapter.Common;
	using Microsoft.XLANGs.BaseTypes;

	/// <summary>
	/// Configuration properties of the SQLXML transmit adapter.
	/// </summary>
	/// <remarks>
	/// A single instance of this class is created per URI configured in a send port. It supports configuration changes and switching URIs within the same send port. 
	/// </remarks>
	[CLSCompliant(false)]
	public class SqlXmlTransmitProperties : Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties
	{
		private bool isTwoWay;
		private string uri;
		private string databaseConnectionString;
		private string rootTag;
		private string commandType;
		private string mappingSchemaPath;
		private string namespaces;
		private string xpath;

		private static int batchSize = 50;
		/// <summary>
		/// Compared case-insensitively in UpdateUriForDynamicSend.
		/// </summary>
		static string protocolAlias = "SQLXML://";
		static PropertyBase isSolicitResponseProp = new BTS.IsSolicitResponse();
		

		/// <summary>
		/// This constructor is used by the adapter to parse adapter level message context properties.
		/// </summary>
		/// <param name="message">The BizTalk message.</param>
		/// <param name="propertyNamespace">The property namespace of the adapter.</param>
		[CLSCompliant(false)]
		public SqlXmlTransmitProperties(IBaseMessage message, string propertyNamespace)
		{
			XmlDocument doc = null;

			//Retrieve the adapter configuration from the context property and use that configuration.
			string adapterConfig = (string)message.Context.Read("AdapterConfig", propertyNamespace);

			// The unboxing cast needs IsSolicitResponse in the context. A missing value makes it
			// throw.
			isTwoWay = (bool)message.Context.Read(isSolicitResponseProp.Name.Name,
				                                  isSolicitResponseProp.Name.Namespace);
			if (adapterConfig != null)
			{
				doc = new XmlDocument();
				// No resolver, so the config XML never pulls in external entities.
				doc.XmlResolver = null;
				doc.LoadXml(adapterConfig);

				LocationConfiguration(doc);
			}			
		}

		public SqlXmlTransmitProperties(string uri)
		{
			// Only the uri is kept. Every other setting stays null through this constructor.
			this.uri = uri;
			UpdateUriForDynamicSend();
		}
	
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

		public string Uri
		{
			get
			{
				return uri;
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


		/// <summary>
		/// This method extracts any configuration properties from the configuration's property
		/// bag that apply to the transmit handler.
		/// </summary>
		/// <param name="configDOM">
		///     The XML Document containing the adapters configuration.
		/// </param>
		///<remarks>
		/// This function is called when the endpoint is initializing it's configuration properties.
		///</remarks> 
		public static void TransmitHandlerConfiguration(XmlDocument configDOM)
		{
		}

		/// <summary>
		///    This function initializes the LocationProperties instance by extracting the 
		///    configuration properities from an XmlDocument.
		///    These properties are used by the endpoint when a config change has occured (When the Update method 
		///    of the endpoint has been called).
		/// </summary>
		/// <param name="configDOM">
		///    A XmlDocument containing the endpoint configuration
		/// </param>
		public void LocationConfiguration(XmlDocument configDOM)
		{
			// A missing element yields an empty string, not null.
			databaseConnectionString = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.Extract(configDOM, "/Config/databaseConnectionString", string.Empty);
			rootTag = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.Extract(configDOM, "/Config/rootTag", string.Empty);
			commandType = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.Extract(configDOM, "/Config/commandType", string.Empty);
			mappingSchemaPath = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.Extract(configDOM, "/Config/mappingSchemaPath", string.Empty);
			namespaces = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.Extract(configDOM, "/Config/namespaces", string.Empty);
			xpath = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.Extract(configDOM, "/Config/xpath", string.Empty);
		}

		/// <summary>
		/// Method to update the URI in case the adapter is Dynamically sending so that protocol alias
		/// in the URI does not causes errors wheile registering for on-ramp adapter.
		/// </summary>
		public void UpdateUriForDynamicSend()
		{
			if (uri.StartsWith(protocolAlias, StringComparison.OrdinalIgnoreCase))
			{
				uri = uri.Substring(protocolAlias.Length);
			}
		}
	}
}
