/*
 * Creates the transmit batch for the SQLXML send adapter, passing everything to the
 * AsyncTransmitterBatch base with SqlXmlTransmitterEndpoint as the endpoint type.
 */
namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System;

	using Microsoft.BizTalk.TransportProxy.Interop;
	using Microsoft.BizTalk.Component.Interop;

	using Microsoft.Samples.BizTalk.Adapter.Common;

	/// <summary>
	/// Transmit batch of the SQLXML transmit adapter.
	/// </summary>
	[CLSCompliant(false)]
	public class SqlXmlTransmitAdapterBatch : AsyncTransmitterBatch
	{
		/// <summary>
		/// SqlXmlTransmitter passes its MaxBatchSize, which its constructor sets to 10.
		/// </summary>
		[CLSCompliant(false)]
		public SqlXmlTransmitAdapterBatch(System.Int32 maxBatchSize, 
			string propertyNamespace, IBTTransportProxy transportProxy,  AsyncTransmitter asyncTransmitter)
			: base(maxBatchSize, typeof( SqlXmlTransmitterEndpoint ), propertyNamespace, null, transportProxy, asyncTransmitter)
		{
		}
	}
}
