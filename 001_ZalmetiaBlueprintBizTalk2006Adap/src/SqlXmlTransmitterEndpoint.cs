namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System.IO;
	using System.Xml;
	using Microsoft.BizTalk.Streaming;
	using Microsoft.BizTalk.Message.Interop;
	using Microsoft.BizTalk.TransportProxy.Interop;
	using Microsoft.BizTalk.Component.Interop;
	using Zalmetia.Blueprint.SqlServer;
	using Microsoft.Samples.BizTalk.Adapter.Common;
	/// <summary>
	/// Endpoint of the SQLXML transmit adapter.
	/// </summary>
	internal class SqlXmlTransmitterEndpoint : AsyncTransmitterEndpoint
	{
		private IBaseMessage solicitMsg						    = null;
		private IBTTransportProxy transportProxy				= null;
		private AsyncTransmitter asyncTransmitter				= null;
		private string propertyNamespace						= null;

		public SqlXmlTransmitterEndpoint(AsyncTransmitter asyncTransmitter) : base(asyncTransmitter)
		{
			this.asyncTransmitter = asyncTransmitter;
			this.transportProxy = asyncTransmitter.TransportProxy;
		}

		/// <summary>
		/// This function is called when the endpoint is opening.
		/// </summary>
		/// <param name="endpointParameters">General information about the endpoint.</param>
		/// <param name="handlerPropertyBag">
		///		Specific configuration properties for this transmit handler 
		/// </param>
		/// <param name="propertyNamespace">Any property namespaces used with this endpoint.</param>
		///<remarks>
		/// The endpoint is closed when no URIs are targeting this endpoint.
		/// </remarks>
		public override void Open(EndpointParameters endpointParameters,  IPropertyBag handlerPropertyBag, string propertyNamespace)
		{
			// Only the namespace is kept. All settings are read per message in ProcessMessage.
			this.propertyNamespace = propertyNamespace;		   
		}

		/// <summary>
		/// This function is called for each messages that is ready to be delivered by this endpoint.
		/// </summary>
		/// <param name="message">The BizTalk message to process.</param>
		/// <returns>A Synchronous 2way request/response message.  Occurs only when the endpoint handles a synchronous 2way transaction.</returns>
		///<remarks>
		/// If the endpoint is handling a synchronous 2way transaction then the method can return a response message otherwise
		/// any messages returned by the this function are discarded.
		///</remarks>
		public override IBaseMessage ProcessMessage(IBaseMessage message)
		{
			solicitMsg = message;
			// Parsed per message, so each message's own AdapterConfig and solicit-response flag
			// apply.
			SqlXmlTransmitProperties props = new SqlXmlTransmitProperties(message, this.propertyNamespace);

			IBaseMessage responseMsg = null;

			// Two-way runs the query and returns its result. One-way applies the body as an
			// updategram and returns null.
			if (props.IsTwoWay)
			{
				Stream response = SendSQLXMLRequest(solicitMsg, props);
				responseMsg = BuildResponseMessage(response, solicitMsg.Context);
			}
			else
			{
				Stream response = SendSQLXMLRequest(solicitMsg, props);
				if (response != null)
				{
					response.Close();
				}
			}

			return responseMsg;
		}

		/// <summary>
		/// This function is called when a direct 2way observers (two way direct bound orchestration or 2way direct bound send port) 
		/// are bound and the Adapter's ProcessMessage funtion returns a message.
		/// </summary>
		private IBaseMessage BuildResponseMessage(Stream response, IBaseMessageContext context)
		{
			IBaseMessage msg = null;

			using(Stream stm = response)
			{
				// Copied into a VirtualStream so the message data stays readable after the
				// response stream is closed below.
				VirtualStream virtStm = new VirtualStream();
				int amtBytesRead = 0;
				byte[]  buffer = new byte[8192];

				while ((amtBytesRead = stm.Read(buffer, 0, buffer.Length)) > 0)
				{
					virtStm.Write(buffer, 0, amtBytesRead);
				}
		
				response.Seek(0,System.IO.SeekOrigin.Begin);
				response.Close();
		
				virtStm.Position = 0;

				IBaseMessageFactory msgFactory = transportProxy.GetMessageFactory();
				msg = msgFactory.CreateMessage();
				IBaseMessagePart msgPart = msgFactory.CreateMessagePart();
				msgPart.Data = virtStm;

				msg.AddPart("Body", msgPart, true);
				// Reuses the request context, so the response carries the request's properties.
				msg.Context = context;
				// Clears the DocumentSpecName copied from the request context, so the response
				// does not keep the request's schema name.
				msg.Context.Write("DocumentSpecName", "http://schemas.microsoft.com/BizTalk/2003/xmlnorm-properties", null);
			}
			
			return msg;
		}

		/// <summary>
		/// Runs the SQLXML query or updategram for the message, using the configured settings
		/// unless the message context overrides them.
		/// </summary>
		/// <param name="msg">BizTalk message</param>
		/// <param name="config">Transmit properties of the message</param>
		/// <returns>Query result stream for a solicit-response send, otherwise null</returns>
		private Stream SendSQLXMLRequest(IBaseMessage msg, SqlXmlTransmitProperties config)
		{
			VirtualStream replyStream = null;
			string contentType = string.Empty;
			IBaseMessagePart bodyPart = msg.BodyPart;

			if (bodyPart != null)
			{
				// Reads the config under the receiver namespace constant, which must equal the
				// transmitter's namespace for AdapterConfig to be found.
				SqlXmlTransmitProperties properties = new SqlXmlTransmitProperties(msg, SqlXmlReceiver.SqlXmlReceiverPropertyNamespace);
				string databaseConnectionString = properties.DatabaseConnectionString;
				string rootTag = properties.RootTag;
				string mappingSchemaPath = properties.MappingSchemaPath;
				string namespaces = properties.Namespaces;
				string xpath = properties.Xpath;

				// Each non-empty context value in the adapter namespace overrides the configured
				// one. Null or empty keeps the config value.
				string databaseConnectionStringContext = (string)msg.Context.Read("databaseConnectionString", SqlXmlReceiver.SqlXmlReceiverPropertyNamespace);
				if (!string.IsNullOrEmpty(databaseConnectionStringContext))
				{
					databaseConnectionString = databaseConnectionStringContext;
				}

				string rootTagContext = (string)msg.Context.Read("rootTag", SqlXmlReceiver.SqlXmlReceiverPropertyNamespace);
				if (!string.IsNullOrEmpty(rootTagContext))
				{
					rootTag = rootTagContext;
				}

				string mappingSchemaPathContext = (string)msg.Context.Read("mappingSchemaPath", SqlXmlReceiver.SqlXmlReceiverPropertyNamespace);
				if (!string.IsNullOrEmpty(mappingSchemaPathContext))
				{
					mappingSchemaPath = mappingSchemaPathContext;
				}

				string namespacesContext = (string)msg.Context.Read("namespaces", SqlXmlReceiver.SqlXmlReceiverPropertyNamespace);
				if (!string.IsNullOrEmpty(namespacesContext))
				{
					namespaces = namespacesContext;
				}

				// The context property is named xpathQuery, not xpath.
				string xpathQueryContext = (string)msg.Context.Read("xpathQuery", SqlXmlReceiver.SqlXmlReceiverPropertyNamespace);
				if (!string.IsNullOrEmpty(xpathQueryContext))
				{
					xpath = xpathQueryContext;
				}

				SqlXml sqlXml = new SqlXml(databaseConnectionString);

				if (config.IsTwoWay)
				{
					replyStream = new VirtualStream();
					// The result is fully loaded into a document and saved before returning, so
					// the reply never depends on the open reader.
					XmlReader results = sqlXml.Query(rootTag, mappingSchemaPath, namespaces, xpath);
					XmlDocument document = new XmlDocument();
					document.Load(results);
					document.Save(replyStream);
					replyStream.Seek(0, SeekOrigin.Begin);
				}
				else
				{
					// The body stream is passed straight to the updategram. Namespaces and xpath
					// play no part on this path.
					sqlXml.UpdateGram(rootTag, mappingSchemaPath, msg.BodyPart.Data);
				}
			}

			// Null for one-way sends and when the message has no body part.
			return replyStream;
		}
	}
}
