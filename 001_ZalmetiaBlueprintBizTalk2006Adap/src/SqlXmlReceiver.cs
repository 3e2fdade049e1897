namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Threading;
	using System.Runtime.InteropServices;

	using Microsoft.BizTalk.Message.Interop;
	using Microsoft.BizTalk.TransportProxy.Interop;
	using Microsoft.BizTalk.Component.Interop;

	using Microsoft.Samples.BizTalk.Adapter.Common;
	using Zalmetia.Blueprint.SqlServer;

	/// <summary>
	/// A class that implements the SQLXML Pick Up Adapter.
	/// </summary>
	[CLSCompliant(false)]
	public class SqlXmlReceiver : Receiver
	{
		/// <summary>
		/// The transmit endpoint also reads per-message overrides from this namespace, so the two
		/// must stay equal.
		/// </summary>
		public const string SqlXmlReceiverPropertyNamespace = 

            "http://schemas.zalmetia.co.uk/Blueprint/BizTalk2006/Adapters/SQLXML";

		public SqlXmlReceiver() : 
			base (
			"SQLXML Adapter",                                    // user friendly name
			"1.0",                                               // version
			"SqlXmlReceive",                                     // Name of the config class for Biztalk Explorer UI
			"SQLXML",                                          // Alias used on the receive location URI
			new Guid("E96195DC-EB5C-4026-9421-0B081C4454E3"),       // CLSID
			SqlXmlReceiverPropertyNamespace,                    // Namespace for property promotion/demotion
			typeof(SqlXmlReceiverEndpoint))                        // Type of the ReceiverEndpoint class       
		{}
	}

	/// <summary>
	/// The class that implements the receive interface for the adapter. A new instance of this 
	/// class gets created for every receive location configured to use this adapter. The instances
	/// of this class typically gets created when the BTS host is started or the receive locaiton is enabled.
	/// </summary>
	internal class SqlXmlReceiverEndpoint : ReceiverEndpoint
	{
		/// <summary>
		/// Polls the database on a timer and submits each non-empty result as a message.
		/// </summary>
		System.Threading.Timer timer;
		private SqlXmlReceiveProperties properties;
		private IBTTransportProxy transportProxy;
		private IBaseMessageFactory messageFactory;
		private ControlledTermination control;
		private string uri;
		private string transportType;
		private string propertyNamespace;

		public SqlXmlReceiverEndpoint() : base() {}

		/// <summary>
		/// Called when the host is starting this endpoint.
		/// </summary>
		/// <param name="uri">The URI of this endpoint.</param>
		/// <param name="config">The endpoint specific configuration entries.</param>
		/// <param name="bizTalkConfig">The BizTalk configuration of the receive location.</param>
		/// <param name="handlerPropertyBag">The adapter supplied policy bag.</param>
		/// <param name="transportProxy">A reference to the transport proxy interface object.</param>
		/// <param name="transportType">The transport type alias name defined in the config file for this custom adapter.</param>
		/// <param name="propertyNamespace">The namespace used to define custom properties used by this adapter.</param>
		/// <param name="control">The instance responsible for controlled termination.</param>
		public override void Open(string uri, IPropertyBag config, IPropertyBag bizTalkConfig, IPropertyBag handlerPropertyBag,
			IBTTransportProxy transportProxy, string transportType, string propertyNamespace, ControlledTermination control)
		{
			properties = new SqlXmlReceiveProperties(uri);

			InitializeProperties(config, bizTalkConfig, handlerPropertyBag);

			this.transportProxy = transportProxy;
			this.control = control;
			this.uri = uri;
			this.transportType = transportType;
			this.propertyNamespace = propertyNamespace;

			messageFactory = transportProxy.GetMessageFactory();

			// Must come last: the timer fires at once and SubmitBatch reads the fields set
			// above.
			Start();
		}

		/// <summary>
		/// Called when either the binding or the configuration of the receive location is changed.
		/// The host does not stop the endpoint when the configuration changes, so the things requiring
		/// change have to be taken care of in this method.
		/// </summary>
		/// <param name="config">The endpoint specific configuration entries.</param>
		/// <param name="bizTalkConfig">The BizTalk configuration of the receive location.</param>
		/// <param name="handlerPropertyBag">The adapter supplied policy bag.</param>
		public override void Update(IPropertyBag config, IPropertyBag bizTalkConfig, IPropertyBag handlerPropertyBag)
		{
			// Disposing the timer does not wait for a callback already running, so that callback
			// may finish with the old properties.
			Stop();

			properties = new SqlXmlReceiveProperties(this.uri);

			//Retrieving adapter specific configuration parameters from 
			//the Policy which is different from the encapsulated ones
			InitializeProperties(config, bizTalkConfig, handlerPropertyBag);

			Start();
		}

		/// <summary>
		/// Called when the host is stopping this endpoint. Any pending batch should be terminated by controlled termination
		/// call whether or not it has any messages in it. 
		/// </summary>
		public override void Dispose()
		{
			Stop();
		}

		private IBaseMessage CreateMessage( Stream stream )
		{
			// Rewinds so the message part is read from the start.
			stream.Seek( 0, SeekOrigin.Begin );
			IBaseMessagePart oMsgPart = messageFactory.CreateMessagePart();
			oMsgPart.Data = stream;
			IBaseMessage pMsg = messageFactory.CreateMessage();
			pMsg.AddPart( "body", oMsgPart, true );

			SystemMessageContext messageContext = new SystemMessageContext( pMsg.Context );
			messageContext.InboundTransportLocation = uri;
			messageContext.InboundTransportType = transportType;

			return pMsg;
		}
		private void InitializeProperties(
			IPropertyBag config,
			IPropertyBag bizTalkConfig, 
			IPropertyBag handlerPropertyBag)
		{
			XmlDocument handlerConfigDOM = ConfigProperties.IfExistsExtractConfigDom(handlerPropertyBag);
			// See if there are any Handler specific properties that need to be added to config, here
			// To do so will require adding a corresponding schema element into the appropriate csd file
			if (handlerConfigDOM != null)
			{
				SqlXmlReceiveProperties.HandlerConfiguration(handlerConfigDOM);
			}

			//Retrieving adapter specific configuration parameters from 
			//the Policy which is different from the encapsulated ones
			ConfigProperties.ExtractConfigDom( config );
			
			properties.LocationConfiguration(config, bizTalkConfig);
		}

		public void SubmitBatch()
		{
			int batchedMessagesCount = 0;
			// Enter fails once termination has begun, and the poll is then skipped without a Leave.
			if ( !control.Enter() )
				return;
			try
			{
				Microsoft.Samples.BizTalk.Adapter.Common.SyncReceiveSubmitBatch submitBatch = null;

				// Ends at BatchSize messages, on an empty result, or when termination is
				// requested.
				for ( ; (batchedMessagesCount < SqlXmlReceiveProperties.BatchSize ) && (!control.TerminateCalled) ; batchedMessagesCount ++ )
				{
					Stream resultStream = null;
					SqlXml xmlQuery = new SqlXml(properties.DatabaseConnectionString);
					XmlReader result = xmlQuery.Query(properties.RootTag, properties.MappingSchemaPath, properties.Namespaces, properties.Xpath);
					XmlDocument queryResult = new XmlDocument();
					queryResult.Load(result);
					// Only a root element with at least one child counts as data. An empty root
					// ends the batch.
					if(queryResult.DocumentElement.ChildNodes.Count > 0)
					{
						resultStream = new MemoryStream();
						queryResult.Save(resultStream);
					}

					//if we've read it all...
					if( null == resultStream )
						break;

					resultStream.Flush();
					resultStream.Seek(0, System.IO.SeekOrigin.Begin);

					IBaseMessage pMsg = CreateMessage( resultStream );
					if ( null == submitBatch )
						submitBatch = new Microsoft.Samples.BizTalk.Adapter.Common.SyncReceiveSubmitBatch( transportProxy, control, 1);

					//The one-way case....
					if ( !properties.IsTwoWay )
						submitBatch.SubmitMessage( pMsg );
				}
				// The count only advances after a message is created, so submitBatch is never null
				// here.
				if( 0 != batchedMessagesCount )
					submitBatch.Done();
			}
			catch (Exception ex)
			{
				// Reported to the transport proxy instead of thrown, because this runs on a timer
				// thread where an unhandled exception would end the process.
				transportProxy.SetErrorInfo(ex);
			}
			finally
			{
				control.Leave();
			}
		}

		private void StreamCopy( Stream dest, Stream src )
		{
			int read = 0;
			byte[] buffer = new byte[4096];
			
			while( (read = src.Read( buffer, 0, buffer.Length) ) > 0 )
				dest.Write( buffer, 0, read );
		}

		private void Start()
		{
			timer = new System.Threading.Timer(new TimerCallback(TimerTask));

			// The first poll runs immediately, then every PollingInterval ms. A period of 0 polls
			// only once. A poll that outlasts the period can overlap the next one.
			timer.Change(0, properties.PollingInterval);
		}

		private void Stop()
		{
			timer.Dispose();
		}

		private void TimerTask(object state)
		{
			SubmitBatch();
		}
	}

}
