/*
 * Sets up a temporary folder holding a mapping schema and a database with two Item rows (Id 1 red,
 * Id 2 blue), then drives the SqlXml receiver through the shared TransportProxy. The same proxy
 * also serves the transmitters that Send creates and the design-time AdapterManagement calls. The
 * proxy records what the adapter hands back (Batches, Errors and Responses), and the assertions
 * read those lists. xUnit builds a new instance for each test, so each test gets its own folder
 * and receiver, and Dispose stops the receiver before removing the files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using BizTalkStandIn;
using Microsoft.BizTalk.Adapter.Framework;
using Microsoft.BizTalk.Message.Interop;
using Microsoft.BizTalk.TransportProxy.Interop;
using Microsoft.Samples.BizTalk.Adapter.Common;
using Xunit;
using Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design;

namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Tests
{
    public class SqlXmlAdapterTests : IDisposable
    {
        private const string AdapterNamespace = SqlXmlReceiver.SqlXmlReceiverPropertyNamespace;
        private const string XmlNormNamespace = "http://schemas.microsoft.com/BizTalk/2003/xmlnorm-properties";
        /// <summary>
        /// Expected bodies in the form XmlNode.OuterXml gives them (double quotes, a space before
        /// /&gt;), so they compare as plain strings with what Xml returns.
        /// </summary>
        private const string Red = "<Root><Item Id=\"1\" Colour=\"red\" /></Root>";
        private const string Blue = "<Root><Item Id=\"2\" Colour=\"blue\" /></Root>";

        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) keeps the files of each test
        /// instance apart from every other instance.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _connectionString;
        private readonly string _schemaPath;
        private readonly TransportProxy _proxy = new TransportProxy();
        private readonly SqlXmlReceiver _receiver = new SqlXmlReceiver();

        public SqlXmlAdapterTests()
        {
            // The folder must exist before Write puts the schema and data files in it, and the
            // receiver is initialized with the proxy before any test adds an endpoint.
            Directory.CreateDirectory(_folder);
            _connectionString = "Data Source=" + Path.Combine(_folder, "db");
            _schemaPath = Write("schema.xsd",
                "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:sql='urn:schemas-microsoft-com:mapping-schema'>" +
                "<xsd:element name='Item' sql:relation='Items'><xsd:complexType><xsd:attribute name='Id'/><xsd:attribute name='Colour'/>" +
                "</xsd:complexType></xsd:element></xsd:schema>");
            // sql:relation='Items' maps each Item element to a table named Items; a missing table
            // of that name is what the failing-poll test expects in its error text.
            new SqlServer.SqlXml(_connectionString).BulkLoad(_schemaPath, Write("data.xml", "<Item Id='1' Colour='red'/><Item Id='2' Colour='blue'/>"));
            _receiver.Initialize(_proxy);
        }

        public void Dispose()
        {
            // Stops polling before the folder is deleted; tests that already called Terminate
            // reach this call a second time.
            _receiver.Terminate();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ReceiveLocationSubmitsEachPollsResultOnceAndUpdateRereadsTheConfiguration()
        {
            // Assert.Single requires the first batch to hold exactly one message, the red row
            // wrapped in the rootTag Root.
            _receiver.AddReceiveEndpoint("SQLXML://r", Bag("AdapterConfig", Config("Item[@Colour='red']")), new PropertyBag());
            IBaseMessage message = Assert.Single(Batch(1));
            Assert.Equal(Red, Xml(message));
            Assert.Equal("SQLXML://r", new SystemMessageContext(message.Context).InboundTransportLocation);

            // The interval is the default 60 seconds, but Batch waits at most 10 seconds, so the
            // test expects the update to start a new poll at once with the blue query rather than
            // wait for the interval.
            _receiver.UpdateEndpointConfig("SQLXML://r", Bag("AdapterConfig", Config("Item[@Colour='blue']")), new PropertyBag());
            Assert.Equal(Blue, Xml(Assert.Single(Batch(2))));
        }

        [Fact]
        public void AFailingPollReachesSetErrorInfoAndPollsAgainOnTheInterval()
        {
            // The "-empty" suffix points the location at another database path that holds no Items
            // table, so every poll fails; with a 50 ms interval, two errors within 10 seconds show
            // the poll repeating after a failure.
            string config = Config("Item", "50", "milliseconds").Replace(_connectionString, _connectionString + "-empty");
            _receiver.AddReceiveEndpoint("SQLXML://r", Bag("AdapterConfig", config), new PropertyBag());

            Assert.True(SpinWait.SpinUntil(() => _proxy.Errors.Count >= 2, 10000));
            // Stopping first keeps Errors and Batches from growing while they are asserted.
            _receiver.Terminate();
            Assert.Contains("Invalid object name 'Items'", _proxy.Errors[0].Message);
            Assert.Empty(_proxy.Batches);
        }

        [Fact]
        public void AnEmptyResultOrATwoWayLocationSubmitsNothing()
        {
            // No Item is green, so this location's query yields an empty result.
            _receiver.AddReceiveEndpoint("SQLXML://empty", Bag("AdapterConfig", Config("Item[@Colour='green']")), new PropertyBag());
            _receiver.AddReceiveEndpoint("SQLXML://twoway", Bag("AdapterConfig", Config("Item")), Bag("TwoWayReceivePort", true));

            // The two-way location's poll ends its batch with nothing in it; Terminate waits for the polls under way.
            Batch(1);
            _receiver.Terminate();
            // Every batch the proxy recorded must hold no message, from either location.
            Assert.All(_proxy.Batches, Assert.Empty);
            Assert.Empty(_proxy.Errors);
        }

        [Theory]
        [InlineData("250", "milliseconds", 250)]
        [InlineData("3", "Seconds", 3000)]
        [InlineData("2", "minutes", 120000)]
        [InlineData("7", "hours", 7)]
        public void PollingIntervalIsScaledByItsUnit(string interval, string unit, int milliseconds)
        {
            // The properties object is built from the location uri alone, so the interval
            // arithmetic is checked without a running receiver; the unit's case is ignored, as the
            // "Seconds" row expects 3 × 1000 = 3000.
            SqlXmlReceiveProperties properties = new SqlXmlReceiveProperties("SQLXML://r");
            properties.LocationConfiguration(Bag("AdapterConfig", Config("Item", interval, unit)), new PropertyBag());

            Assert.Equal(milliseconds, properties.PollingInterval);
        }

        [Fact]
        public void OneWaySendAppliesTheBodyAsAnUpdateGram()
        {
            // The update gram's before block selects Item Id 1 and its after block sets its Colour
            // to blue, leaving both rows blue.
            Send(Config("Item"), false,
                "<ROOT xmlns:updg='urn:schemas-microsoft-com:xml-updategram'><updg:sync>" +
                "<updg:before><Item Id='1'/></updg:before><updg:after><Item Colour='blue'/></updg:after>" +
                "</updg:sync></ROOT>");

            // A one-way send must produce no response message.
            Assert.Empty(_proxy.Responses);
            XmlReader reader = new SqlServer.SqlXml(_connectionString).Query("Root", _schemaPath, null, "Item[@Colour='blue']");
            // A new XmlReader starts before any node, where ReadOuterXml returns an empty string;
            // MoveToContent puts it on the root element first.
            reader.MoveToContent();
            Assert.Equal("<Root><Item Id=\"1\" Colour=\"blue\" /><Item Id=\"2\" Colour=\"blue\" /></Root>", reader.ReadOuterXml());
        }

        [Fact]
        public void SolicitResponseSendReturnsTheQueryResultWithoutTheRequestsDocumentSpecName()
        {
            // Send writes DocumentSpecName into the xmlnorm namespace, as the host would for a
            // request whose schema is known.
            Send(Config("Item[@Id='2']"), true, "<Request />", "DocumentSpecName", "Request");

            IBaseMessage response = Assert.Single(_proxy.Responses);
            Assert.Equal(Blue, Xml(response));
            // The request's DocumentSpecName must not be carried over to the response's context.
            Assert.Null(response.Context.Read("DocumentSpecName", XmlNormNamespace));
        }

        [Fact]
        public void NonEmptyContextPropertiesInTheAdapterNamespaceOverrideTheConfiguration()
        {
            // The configuration points at the database without the Items table and asks for Id 1,
            // so only the overrides can produce the Id 2 row.
            string config = Config("Item[@Id='1']").Replace(_connectionString, _connectionString + "-empty");

            // mappingSchemaPath is given as an empty string, which the test expects to leave the
            // configured schema path in use while the other three values take effect.
            Send(config, true, "<Request />",
                "databaseConnectionString", _connectionString, "rootTag", "Other", "xpathQuery", "Item[@Id='2']", "mappingSchemaPath", "");

            Assert.Equal("<Other><Item Id=\"2\" Colour=\"blue\" /></Other>", Xml(Assert.Single(_proxy.Responses)));
        }

        [Fact]
        public void ConfigSchemasDeclareTheLocationPropertiesWithTheirDisplayText()
        {
            AdapterManagement management = new AdapterManagement();
            string[][] properties = new[] { ConfigType.ReceiveHandler, ConfigType.ReceiveLocation, ConfigType.TransmitHandler, ConfigType.TransmitLocation }
                .Select(type =>
                {
                    // For each of the four config types, the schema is parsed and compiled, and
                    // the child element names of its first element are read in order, leaving out
                    // uri.
                    XmlSchema schema = XmlSchema.Read(new StringReader(management.GetConfigSchema(type)), null);
                    XmlSchemaSet set = new XmlSchemaSet();
                    set.Add(schema);
                    // Compiling makes the test fail on a schema that does not compile, not only on
                    // one that does not parse.
                    set.Compile();
                    // A schema whose first element has no sequence particle casts to null, and ?.
                    // then gives null; the handler schemas are expected to be of this kind.
                    return ((XmlSchemaSequence)((XmlSchemaComplexType)((XmlSchemaElement)schema.Items[0]).SchemaType).Particle)?.Items
                        .Cast<XmlSchemaElement>().Select(element => element.Name).Where(name => name != "uri").ToArray();
                }).ToArray();

            string[] location = { "databaseConnectionString", "rootTag", "commandType", "mappingSchemaPath" };
            Assert.Null(properties[0]);
            // The receive location adds the polling fields between the four shared fields and
            // namespaces/xpath; Assert.Equal also checks their order.
            Assert.Equal(location.Concat(new[] { "pollingInterval", "pollingIntervalUnit", "namespaces", "xpath" }), properties[1]);
            Assert.Null(properties[2]);
            Assert.Equal(location.Concat(new[] { "namespaces", "xpath" }), properties[3]);
            Assert.Contains(">Polling interval unit</displayName>", management.GetConfigSchema(ConfigType.ReceiveLocation));
        }

        [Fact]
        public void ValidationPassesHandlersThroughAndGivesLocationsTheirUri()
        {
            AdapterManagement management = new AdapterManagement();
            Assert.Equal("<Config />", management.ValidateConfiguration(ConfigType.ReceiveHandler, "<Config />"));
            Assert.Equal("<Config />", management.ValidateConfiguration(ConfigType.TransmitHandler, "<Config />"));

            Assert.Equal("SQLXML://Root/XPath/Item[@Id='1']", Uri(management.ValidateConfiguration(ConfigType.ReceiveLocation, Config("Item[@Id='1']"))));
            string transmit = Config("Item").Replace("<pollingInterval>", "<uri>old</uri><pollingInterval>");
            Assert.Equal("SQLXML://Root/XPath", Uri(management.ValidateConfiguration(ConfigType.TransmitLocation, transmit)));
        }

        [Fact]
        public void ValidationNamesAMissingOrEmptyField()
        {
            AdapterManagement management = new AdapterManagement();
            // Removing the exact text "<pollingInterval>60</pollingInterval>" relies on Config's
            // default interval of 60.
            Exception missing = Assert.Throws<ApplicationException>(() => management.ValidateConfiguration(ConfigType.ReceiveLocation,
                Config("Item").Replace("<pollingInterval>60</pollingInterval>", "")));
            Assert.Contains("\"pollingInterval\"", missing.Message);

            // Config contains _schemaPath once, so this leaves
            // <mappingSchemaPath></mappingSchemaPath> empty rather than missing.
            Exception empty = Assert.Throws<ApplicationException>(() => management.ValidateConfiguration(ConfigType.TransmitLocation,
                Config("Item").Replace(_schemaPath, "")));
            Assert.Contains("\"mappingSchemaPath\"", empty.Message);
        }

        [Fact]
        public void ServiceDialogsReturnTheChosenFilesTextOrNothingWhenCancelled()
        {
            AdapterManagement management = new AdapterManagement();
            // The answer is scheduled before the call because the dialog blocks that call until it
            // closes.
            AnswerDialog(Write("service.wsdl", "<definitions />"));
            Assert.Equal(new[] { "<definitions />" }, management.GetServiceDescription(new string[0]));

            AnswerDialog(null);
            // Cancelling the dialog is expected to give an empty string, not null.
            Assert.Equal("", management.GetServiceOrganization(new PropertyBag(), "node"));

            string schema;
            // No timer is set for this call, so the test expects GetSchema to return without
            // showing a dialog.
            Assert.Equal(Result.Success, management.GetSchema("service.xsd", "urn:service", out schema));
            Assert.Null(schema);
        }

        /// <summary>Types the file name into the dialog and opens it, or cancels it when the name is null.</summary>
        private static void AnswerDialog(string fileName)
        {
            // A Windows Forms timer ticks through the message loop, which a modal dialog keeps
            // running, so the tick fires while the dialog is open.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Stopping at once makes the timer answer a single dialog only.
                timer.Stop();
                System.Windows.Forms.FormCollection forms = System.Windows.Forms.Application.OpenForms;
                // The last open form is taken as the dialog; its focused control receives the name
                // and its accept button is clicked.
                System.Windows.Forms.Form dialog = forms[forms.Count - 1];
                if (fileName == null)
                {
                    dialog.Close();
                    return;
                }
                dialog.ActiveControl.Text = fileName;
                dialog.AcceptButton.PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Defaults give 60 seconds; the other tests edit the returned text with Replace, so they
        /// depend on this exact element order and spelling.
        /// </summary>
        private string Config(string xpath, string interval = "60", string unit = "seconds")
        {
            return "<Config><databaseConnectionString>" + _connectionString + "</databaseConnectionString><rootTag>Root</rootTag>" +
                "<commandType>XPath</commandType><mappingSchemaPath>" + _schemaPath + "</mappingSchemaPath>" +
                "<pollingInterval>" + interval + "</pollingInterval><pollingIntervalUnit>" + unit + "</pollingIntervalUnit>" +
                "<namespaces>xmlns:q='urn:q'</namespaces><xpath>" + xpath + "</xpath></Config>";
        }

        /// <summary>Hands the transmitter one message as the host does, with the location's configuration and the given adapter properties in its context.</summary>
        private void Send(string config, bool solicitResponse, string body, params string[] properties)
        {
            IBaseMessage message = new Message();
            message.AddPart("body", new MessagePart { Data = new MemoryStream(Encoding.UTF8.GetBytes(body)) }, true);
            message.Context.Write("AdapterConfig", AdapterNamespace, config);
            message.Context.Write("IsSolicitResponse", "http://schemas.microsoft.com/BizTalk/2003/system-properties", solicitResponse);
            // Properties come as name/value pairs; an odd count makes properties[index + 1] throw
            // IndexOutOfRangeException.
            for (int index = 0; index < properties.Length; index += 2)
            {
                message.Context.Write(properties[index], properties[index] == "DocumentSpecName" ? XmlNormNamespace : AdapterNamespace, properties[index + 1]);
            }
            // Each call makes a new transmitter on the shared proxy, so its responses land in
            // _proxy.Responses; Done follows TransmitMessage to end the batch.
            SqlXmlTransmitter transmitter = new SqlXmlTransmitter();
            transmitter.Initialize(_proxy);
            IBTTransmitterBatch batch = transmitter.GetBatch();
            batch.TransmitMessage(message);
            batch.Done();
        }

        private IBaseMessage[] Batch(int count)
        {
            // SpinUntil returns false after 10000 ms, so a missing batch fails the assertion
            // instead of hanging; count is 1-based, so Batch(2) returns _proxy.Batches[1].
            Assert.True(SpinWait.SpinUntil(() => _proxy.Batches.Count >= count, 10000));
            return _proxy.Batches[count - 1];
        }

        private static PropertyBag Bag(string name, object value)
        {
            PropertyBag bag = new PropertyBag();
            bag.Write(name, value);
            return bag;
        }

        private static string Xml(IBaseMessage message)
        {
            XmlDocument document = new XmlDocument();
            document.Load(message.BodyPart.Data);
            // Loading and reserializing the body turns it into the OuterXml form that Red and Blue
            // are written in.
            return document.DocumentElement.OuterXml;
        }

        private static string Uri(string config)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(config);
            // A configuration without Config/uri gives null here, and reading InnerText then
            // throws NullReferenceException.
            return document.SelectSingleNode("Config/uri").InnerText;
        }

        private string Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
