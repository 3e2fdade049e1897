/*
 * Runs SqlXml against a file-based database in a temporary folder for each test. The constructor
 * writes a mapping schema, bulk loads two Item rows and one Tag row through it, and each test then
 * queries or changes that data. The schema maps Item to the Items relation, its Label element to
 * ItemLabel and its Id attribute to ItemId, while Colour and Tag's Name carry no sql:field. Query
 * wraps matches in a Root element and returns serialized XML, so assertions compare exact strings,
 * including the quoting and spacing XmlDocument writes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SqlServerStandIn;
using Xunit;

namespace Zalmetia.Blueprint.SqlServer.Tests
{
    public class SqlXmlTests : IDisposable
    {
        private const string Schema =
            "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:sql='urn:schemas-microsoft-com:mapping-schema'>" +
            "<xsd:element name='Item' sql:relation='Items'><xsd:complexType>" +
            "<xsd:sequence><xsd:element name='Label' type='xsd:string' sql:field='ItemLabel'/></xsd:sequence>" +
            "<xsd:attribute name='Id' sql:field='ItemId'/><xsd:attribute name='Colour'/>" +
            "</xsd:complexType></xsd:element>" +
            "<xsd:element name='Tag' sql:relation='Tags'><xsd:complexType><xsd:attribute name='Name'/></xsd:complexType></xsd:element>" +
            "</xsd:schema>";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _connectionString;
        private readonly string _schemaPath;
        private readonly SqlXml _sqlXml;

        public SqlXmlTests()
        {
            Directory.CreateDirectory(_folder);
            // The path lies under the folder of this test instance, so every test starts from its
            // own freshly loaded database.
            _connectionString = "Data Source=" + Path.Combine(_folder, "db");
            _schemaPath = Write("schema.xsd", Schema);
            _sqlXml = new SqlXml(_connectionString);
            _sqlXml.BulkLoad(_schemaPath, Write("data.xml",
                "<Item Id='1' Colour='red'><Label>one</Label></Item><Item Id='2' Colour='blue'><Label>two</Label></Item><Tag Name='x'/>"));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        private string Query(string xpath)
        {
            // Root names the element that wraps the matched rows. The namespace declaration is
            // passed along even though no XPath here uses the q prefix.
            XmlReader reader = _sqlXml.Query("Root", _schemaPath, "xmlns:q='urn:unused'", xpath);
            // MoveToContent skips any declaration, whitespace or comments, so XmlDocument.Load
            // starts at the result element.
            reader.MoveToContent();
            XmlDocument result = new XmlDocument();
            result.Load(reader);
            return result.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Three sync blocks: before plus after updates Item 1 to green, before alone deletes Item
        /// 2, and after alone inserts Item 3.
        /// </summary>
        private const string UpdateGram =
            "<ROOT xmlns:updg='urn:schemas-microsoft-com:xml-updategram'>" +
            "<updg:sync><updg:before><Item Id='1'/></updg:before><updg:after><Item Colour='green'/></updg:after></updg:sync>" +
            "<updg:sync><updg:before><Item Id='2'/></updg:before></updg:sync>" +
            "<updg:sync><updg:after><Item Id='3' Colour='red'><Label>three</Label></Item></updg:after></updg:sync>" +
            "</ROOT>";

        /// <summary>
        /// Item 1 keeps its Id and Label even though the after block named only Colour, so fields
        /// absent from an update stay unchanged. Item 2 is gone and Item 3 is added.
        /// </summary>
        private const string Applied =
            "<Root><Item Id=\"1\" Colour=\"green\"><Label>one</Label></Item><Item Id=\"3\" Colour=\"red\"><Label>three</Label></Item></Root>";

        [Fact]
        public void BulkLoadCreatesTheTablesAndQueryReturnsTheMatchingRows()
        {
            // An absolute path with a predicate picks only Item 2, and a bare element name also
            // works as a path.
            Assert.Equal("<Root><Item Id=\"2\" Colour=\"blue\"><Label>two</Label></Item></Root>", Query("/Item[Label='two']"));
            Assert.Equal("<Root><Tag Name=\"x\" /></Root>", Query("Tag"));
        }

        [Fact]
        public void UpdateGramFromAFileInsertsUpdatesAndDeletes()
        {
            _sqlXml.UpdateGram("Root", _schemaPath, Write("updategram.xml", UpdateGram));

            Assert.Equal(Applied, Query("Item"));
        }

        [Fact]
        public void UpdateGramFromADocumentOrAStreamAppliesIt()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(UpdateGram);
            _sqlXml.UpdateGram("Root", _schemaPath, document);
            Assert.Equal(Applied, Query("Item"));

            // The stream overload reads the UTF-8 bytes of an updategram that deletes Item 3,
            // leaving only the updated Item 1.
            _sqlXml.UpdateGram("Root", _schemaPath, new MemoryStream(Encoding.UTF8.GetBytes(
                "<ROOT xmlns:updg='urn:schemas-microsoft-com:xml-updategram'><updg:sync><updg:before><Item Id='3'/></updg:before></updg:sync></ROOT>")));
            Assert.Equal("<Root><Item Id=\"1\" Colour=\"green\"><Label>one</Label></Item></Root>", Query("Item"));

            // The cast selects the XmlDocument overload, which rejects null.
            Assert.Throws<ArgumentNullException>(() => _sqlXml.UpdateGram("Root", _schemaPath, (XmlDocument)null));
        }

        [Fact]
        public void ClearQueueReceivesEveryMessage()
        {
            // A second schema maps M elements to the Inbox relation and stores B in message_body.
            // The entity-escaped attribute values make each body a small XML fragment.
            string queueSchema = Write("queue.xsd",
                "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:sql='urn:schemas-microsoft-com:mapping-schema'>" +
                "<xsd:element name='M' sql:relation='Inbox'><xsd:complexType><xsd:attribute name='B' sql:field='message_body'/></xsd:complexType></xsd:element>" +
                "</xsd:schema>");
            _sqlXml.BulkLoad(queueSchema, Write("queue.xml", "<M B='&lt;a/&gt;'/><M B='&lt;b/&gt;'/><M B='&lt;c/&gt;'/>"));

            // ClearQueue must take every loaded message, not just one, so the Inbox table read
            // afterwards has zero rows.
            ServiceBroker.ClearQueue(new StoreConnection(_connectionString), "Inbox");

            Assert.Equal(0, new TableStore(_connectionString).Read("Inbox").Rows.Count);
        }
    }
}
