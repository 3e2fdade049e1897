// Stand-in for SQLXML 4.0's managed classes (Microsoft.Data.SqlXml): XPath queries over the mapping
// schema's XML view of the store's tables, and updategrams applied to those tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using SqlServerStandIn;

namespace Microsoft.Data.SqlXml
{
    public enum SqlXmlCommandType
    {
        XPath,
        UpdateGram
    }

    public class SqlXmlCommand
    {
        private const string UpdateGramNamespace = "urn:schemas-microsoft-com:xml-updategram";
        private readonly string _connectionString;

        public SqlXmlCommand(string connectionString)
        {
            _connectionString = connectionString;
        }

        public string RootTag { get; set; }
        public Stream CommandStream { get; set; }
        public SqlXmlCommandType CommandType { get; set; }
        public string SchemaPath { get; set; }
        public string Namespaces { get; set; }
        public string CommandText { get; set; }

        /// <summary>
        /// Runs the XPath over the XML view of the tables; the matches come wrapped in RootTag.
        /// </summary>
        public XmlReader ExecuteXmlReader()
        {
            // CommandType is not read, so CommandText is always run as XPath. Each match is a flat
            // element of one table's row, never nested through sql:relationship as SQLXML's XML
            // view would be.
            TableStore store = new TableStore(_connectionString);
            XmlDocument view = new XmlDocument();
            StringBuilder rows = new StringBuilder();
            foreach (MappedElement element in MappingSchema.Load(SchemaPath))
            {
                foreach (DataRow row in store.ReadExisting(element.Table).Rows)
                {
                    rows.Append(element.WriteRow(view, row).OuterXml);
                }
            }

            // The view is a fragment: the schema's elements stand at its top, where a path starts.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            XPathNavigator navigator = new XPathDocument(XmlReader.Create(new StringReader(rows.ToString()), settings)).CreateNavigator();
            XmlNamespaceManager namespaces = new XmlNamespaceManager(navigator.NameTable);
            foreach (Match declaration in Regex.Matches(Namespaces ?? "", "xmlns:(\\w+)\\s*=\\s*[\"']([^\"']*)[\"']"))
            {
                namespaces.AddNamespace(declaration.Groups[1].Value, declaration.Groups[2].Value);
            }
            StringBuilder result = new StringBuilder();
            foreach (XPathNavigator match in navigator.Select(CommandText, namespaces))
            {
                result.Append(match.OuterXml);
            }
            if (!string.IsNullOrEmpty(RootTag))
            {
                result.Insert(0, "<" + RootTag + ">").Append("</" + RootTag + ">");
            }
            return XmlReader.Create(new StringReader(result.ToString()), settings);
        }

        /// <summary>
        /// Applies each sync block of the updategram: an after element alone inserts, a before
        /// element alone deletes, and a pair updates the rows the before element matches.
        /// </summary>
        public void ExecuteNonQuery()
        {
            // CommandType and CommandText are not read here; the updategram always comes from
            // CommandStream. The attributes updg:key-fields, updg:nullvalue and updg:at-identity
            // are never looked at, so a before element matches rows on all of its values.
            TableStore store = new TableStore(_connectionString);
            List<MappedElement> mapping = MappingSchema.Load(SchemaPath);
            Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
            XmlDocument updateGram = new XmlDocument();
            updateGram.Load(CommandStream);

            foreach (XmlElement sync in updateGram.GetElementsByTagName("sync", UpdateGramNamespace))
            {
                List<XmlElement> before = Block(sync, "before");
                List<XmlElement> after = Block(sync, "after");
                List<XmlElement> unpaired = new List<XmlElement>(before);
                for (int index = 0; index < after.Count; index++)
                {
                    string id = after[index].GetAttribute("id", UpdateGramNamespace);
                    XmlElement pair = id.Length > 0
                        ? before.Find(element => element.GetAttribute("id", UpdateGramNamespace) == id)
                        : (before.Count == after.Count ? before[index] : null);
                    MappedElement mapped = Map(mapping, after[index]);
                    DataTable table = Table(store, tables, mapped.Table);
                    Dictionary<string, string> values = mapped.ReadRow(after[index]);
                    if (pair == null)
                    {
                        DataRow row = table.NewRow();
                        foreach (KeyValuePair<string, string> value in values)
                        {
                            row[value.Key] = value.Value;
                        }
                        table.Rows.Add(row);
                        continue;
                    }
                    unpaired.Remove(pair);
                    foreach (DataRow row in Matching(table, Map(mapping, pair).ReadRow(pair)))
                    {
                        foreach (KeyValuePair<string, string> value in values)
                        {
                            row[value.Key] = value.Value;
                        }
                    }
                }
                foreach (XmlElement element in unpaired)
                {
                    MappedElement mapped = Map(mapping, element);
                    DataTable table = Table(store, tables, mapped.Table);
                    foreach (DataRow row in Matching(table, mapped.ReadRow(element)))
                    {
                        table.Rows.Remove(row);
                    }
                }
            }

            // Tables are written only after every sync block has run, so an exception in any block
            // drops the changes of the earlier blocks too. SQLXML instead commits each sync block
            // as its own transaction.
            foreach (DataTable table in tables.Values)
            {
                store.Write(table);
            }
        }

        private static List<XmlElement> Block(XmlElement sync, string name)
        {
            return sync.ChildNodes.OfType<XmlElement>()
                .Where(block => block.LocalName == name && block.NamespaceURI == UpdateGramNamespace)
                .SelectMany(block => block.ChildNodes.OfType<XmlElement>())
                .ToList();
        }

        private static MappedElement Map(List<MappedElement> mapping, XmlElement element)
        {
            MappedElement mapped = MappingSchema.Find(mapping, element);
            if (mapped == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The mapping schema has no element '{0}'.", element.Name));
            }
            return mapped;
        }

        private static DataTable Table(TableStore store, Dictionary<string, DataTable> tables, string name)
        {
            DataTable table;
            if (!tables.TryGetValue(name, out table))
            {
                table = store.ReadExisting(name);
                tables[name] = table;
            }
            return table;
        }

        private static List<DataRow> Matching(DataTable table, Dictionary<string, string> values)
        {
            List<DataRow> rows = table.Rows.Cast<DataRow>()
                .Where(row => values.All(value => !row.IsNull(value.Key) && (string)row[value.Key] == value.Value))
                .ToList();
            if (rows.Count == 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "No row of '{0}' matches the before element.", table.TableName));
            }
            return rows;
        }
    }
}
