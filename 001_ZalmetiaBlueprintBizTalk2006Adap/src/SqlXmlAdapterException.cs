/*
 * Defines the exception the SQLXML adapter raises: a plain ApplicationException with the usual set
 * of constructors.
 */
namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Exception raised by the SQLXML adapter.
	/// </summary>
	internal class SqlXmlAdapterException : ApplicationException
	{
		public static string UnhandledTransmit_Error = "The .Net File Adapter encounted an error transmitting a batch of messages.";

		public SqlXmlAdapterException() : base() {}

		public SqlXmlAdapterException( string msg ) : base(msg) {}

		/// <summary>
		/// Wraps a caught exception under an empty message of its own.
		/// </summary>
		public SqlXmlAdapterException( Exception inner ) : base( String.Empty, inner ) {}

		public SqlXmlAdapterException( string msg, Exception e ) : base (msg, e) {}

		/// <summary>
		/// Serialization constructor, used when the exception is rebuilt from a SerializationInfo.
		/// </summary>
		protected SqlXmlAdapterException( SerializationInfo info, StreamingContext context ) : base ( info, context ) {}
	}
}
