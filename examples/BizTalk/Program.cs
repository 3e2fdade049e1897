/*
 * Runs the SQLXML adapter end to end. It loads sample data into a fresh store, validates the
 * receive and transmit location files through AdapterManagement, runs one receive poll, then sends
 * a one-way message and a solicit-response message, printing each result. Main sets the static
 * connection string and input folder first, and Configure and the later queries read them. One
 * TransportProxy collects receive batches, errors and send responses alike.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using BizTalkStandIn;
using Microsoft.BizTalk.Adapter.Framework;
using Microsoft.BizTalk.Message.Interop;
using Microsoft.BizTalk.TransportProxy.Interop;
using Microsoft.Samples.BizTalk.Adapter.Common;
using Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml;
using Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design;
using Zalmetia.Blueprint.SqlServer;

// Plays BizTalk's part for the SQLXML adapter on the stand-in host in stubs/BizTalk, over the
// stand-in store in stubs/SqlXml: a receive location from ReceiveLocation.xml, then a one-way and a
// solicit-response send to the location in TransmitLocation.xml.
// Usage: BizTalkExample.exe [store folder]
internal static class Program
{
    private static string _connectionString;
    private static string _input;

    private static void Main(string[] args)
    {
        // Deleting any old store gives each run the same starting data; the default folder "store"
        // is resolved against the working directory.
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "store");
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
        _connectionString = "Data Source=" + folder;
        _input = AppDomain.CurrentDomain.BaseDirectory;
        string schema = Path.Combine(_input, "Library.xsd");
        // Fills the new store from LibraryData.xml using the mapping in Library.xsd before either
        // location uses it.
        new SqlXml(_connectionString).BulkLoad(schema, Path.Combine(_input, "LibraryData.xml"));

        // The administration tools validate a location's configuration, which gives it its uri.
        AdapterManagement management = new AdapterManagement();
        XmlDocument receiveLocation = Configure(management, ConfigType.ReceiveLocation, "ReceiveLocation.xml");
        XmlDocument transmitLocation = Configure(management, ConfigType.TransmitLocation, "TransmitLocation.xml");

        TransportProxy proxy = new TransportProxy();
        SqlXmlReceiver receiver = new SqlXmlReceiver();
        receiver.Initialize(proxy);
        PropertyBag adapterConfig = new PropertyBag();
        adapterConfig.Write("AdapterConfig", receiveLocation.OuterXml);
        // The uri read back after validation is the endpoint's address; the location XML goes in
        // under AdapterConfig.
        receiver.AddReceiveEndpoint(receiveLocation.SelectSingleNode("Config/uri").InnerText, adapterConfig, new PropertyBag());
        // The location polls at once; the first poll's batch is all this run waits for.
        SpinWait.SpinUntil(() => proxy.Batches.Count > 0 || proxy.Errors.Count > 0, 60000);
        // On timeout SpinUntil returns false and the run carries on, printing only what arrived
        // within the 60 seconds.
        receiver.Terminate();
        foreach (Exception error in proxy.Errors)
        {
            Console.WriteLine("Error: " + error.Message);
        }
        foreach (IBaseMessage[] batch in proxy.Batches)
        {
            foreach (IBaseMessage message in batch)
            {
                Console.WriteLine("Submitted from " + new SystemMessageContext(message.Context).InboundTransportLocation + ":");
                Console.WriteLine(Body(message));
            }
        }

        SqlXmlTransmitter transmitter = new SqlXmlTransmitter();
        transmitter.Initialize(proxy);
        IBTTransmitterBatch oneWay = transmitter.GetBatch();
        // The update gram goes out with solicit-response false, so the store change is checked by
        // querying Books afterwards rather than by reading a reply.
        oneWay.TransmitMessage(Message(transmitLocation, false, File.ReadAllText(Path.Combine(_input, "LoanUpdateGram.xml"))));
        oneWay.Done();
        XmlReader books = new SqlXml(_connectionString).Query("Books", schema, "xmlns:lib=\"urn:zalmetia:examples:library\"", "lib:Book");
        // MoveToContent moves to the first element, and ReadOuterXml prints only that element with
        // its children.
        books.MoveToContent();
        Console.WriteLine("Books after the one-way send: " + books.ReadOuterXml());

        IBTTransmitterBatch solicitResponse = transmitter.GetBatch();
        solicitResponse.TransmitMessage(Message(transmitLocation, true, "<LoansRequest />"));
        solicitResponse.Done();
        // Replies are read from the proxy after Done; the DocumentSpecName line shows whether the
        // reply carries the value that Message gave the request.
        foreach (IBaseMessage response in proxy.Responses)
        {
            Console.WriteLine("Solicit-response reply:");
            Console.WriteLine(Body(response));
            Console.WriteLine("Its DocumentSpecName: " + (response.Context.Read("DocumentSpecName", "http://schemas.microsoft.com/BizTalk/2003/xmlnorm-properties") ?? "(none)"));
        }
    }

    /// <summary>The location's configuration from the file, on this run's store and schema, as validated.</summary>
    private static XmlDocument Configure(AdapterManagement management, ConfigType type, string file)
    {
        XmlDocument config = new XmlDocument();
        config.Load(Path.Combine(_input, file));
        // The file must hold these two elements, or SelectSingleNode returns null and the
        // assignment throws; their values are replaced with this run's store and schema.
        config.SelectSingleNode("Config/databaseConnectionString").InnerText = _connectionString;
        config.SelectSingleNode("Config/mappingSchemaPath").InnerText = Path.Combine(_input, "Library.xsd");
        // Replaces the document with the validated XML, so the uri printed and returned is the one
        // that validation produced.
        config.LoadXml(management.ValidateConfiguration(type, config.OuterXml));
        Console.WriteLine(type + " " + config.SelectSingleNode("Config/uri").InnerText);
        return config;
    }

    /// <summary>A message as the host hands it to a send port: the location's configuration and uri in its context.</summary>
    private static IBaseMessage Message(XmlDocument location, bool solicitResponse, string body)
    {
        IBaseMessageFactory factory = new MessageFactory();
        IBaseMessage message = factory.CreateMessage();
        IBaseMessagePart part = factory.CreateMessagePart();
        part.Data = new MemoryStream(Encoding.UTF8.GetBytes(body));
        message.AddPart("body", part, true);
        message.Context.Write("AdapterConfig", SqlXmlReceiver.SqlXmlReceiverPropertyNamespace, location.OuterXml);
        // Taking the name from the property type keeps the IsSolicitResponse name and namespace
        // matched.
        XmlQualifiedName isSolicitResponse = new BTS.IsSolicitResponse().Name;
        message.Context.Write(isSolicitResponse.Name, isSolicitResponse.Namespace, solicitResponse);
        message.Context.Write("DocumentSpecName", "http://schemas.microsoft.com/BizTalk/2003/xmlnorm-properties", "LoansRequest");
        new SystemMessageContext(message.Context).OutboundTransportLocation = location.SelectSingleNode("Config/uri").InnerText;
        return message;
    }

    private static string Body(IBaseMessage message)
    {
        // Reads from the stream's current position to the end.
        return new StreamReader(message.BodyPart.Data).ReadToEnd();
    }
}
