namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System;
	using System.Xml;
	using System.Runtime.InteropServices;

	using Microsoft.BizTalk.TransportProxy.Interop;
	using Microsoft.BizTalk.Message.Interop;
	using Microsoft.BizTalk.Component.Interop;

	using Microsoft.Samples.BizTalk.Adapter.Common;
	using Zalmetia.Blueprint.SqlServer;

	/// <summary>
	/// The SQLXML transmit adapter.
	/// </summary>
	[CLSCompliant(false)]
	public sealed class SqlXmlTransmitter : AsyncTransmitter
	{
		/// <summary>
		/// The transport type and property namespace must equal the receiver's values. The endpoint
		/// reads context overrides from that namespace.
		/// </summary>
		public SqlXmlTransmitter():
			// Create an Adapter with these characteristics:
			//    User friendly name for the transmit adapter
			//    user friendly version for the transmit adapter
			//    .Net class to provide configuration capabilities for the property pages in the BizTalk Explorer UI
			//    Alias to this transport for this endpoint
			//    guid of transmit class
			//    Namespace used for property promotion
			//    Type of the endpoint for this endpoint
			//    Maximium batch size for this endpoint
			//
			base("SQLXML Transmit Adapter",							// Friendly name (shows in BTSNtSvc.exe.config file)
				"1.0",												// Version (shows in BTSNtSvc.exe.config file)
				"SqlXmlTransmit",									// Configuration class name (shows in BizTalk Explorer UI)
				"SQLXML",									// Transport Type on Send Port URI
				new Guid("3C88EA68-AA85-4136-98C5-63AEC7AA3E70"),	// Guid  (shows in BTSNtSvc.exe.config file)
				SqlXmlReceiver.SqlXmlReceiverPropertyNamespace,		// Property Namespace (shows in BizTalk Explorer UI)
				typeof(SqlXmlTransmitterEndpoint),					// Endpoint class
				10													// MaxBatchSize
		)
		{}
	
		/// <summary>
		/// Create an instance of the transmit adapter batch class for this endpoint.
		/// </summary>
		/// <returns>An instance of the Batch class to use in this endpoint.</returns>
		[CLSCompliant(false)]
		protected override Microsoft.BizTalk.TransportProxy.Interop.IBTTransmitterBatch CreateAsyncTransmitterBatch()
		{
			return new SqlXmlTransmitAdapterBatch(
						MaxBatchSize,
						SqlXmlReceiver.SqlXmlReceiverPropertyNamespace,
						TransportProxy,
						this);
		}

		[CLSCompliant(false)]
		public Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties CreateProperties(string uri)
		{
			return new SqlXmlTransmitProperties(uri);
		}

		// Runs when the handler configuration is loaded. 
		protected override void HandlerPropertyBagLoaded()
		{
			// HandlerPropertyBag is null when no handler configuration exists. The check keeps
			// that case from throwing.
			Microsoft.BizTalk.Component.Interop.IPropertyBag propBag = HandlerPropertyBag;
			if( null != propBag )
			{
				System.Xml.XmlDocument document = Microsoft.Samples.BizTalk.Adapter.Common.ConfigProperties.IfExistsExtractConfigDom( propBag );
				if( null != document )
				{
					SqlXmlTransmitProperties.TransmitHandlerConfiguration(document);
				}
				
			}
		}
	}
}
