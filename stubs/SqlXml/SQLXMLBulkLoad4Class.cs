// Stand-in for SQLXML 4.0's XML Bulk Load component (SQLXMLBULKLOADLib): loads the elements of an
// XML data file that the mapping schema maps into the store's tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using SqlServerStandIn;

namespace SQLXMLBULKLOADLib
{
    public class SQLXMLBulkLoad4Class
    {
        public bool CheckConstraints { get; set; }
        public bool XMLFragment { get; set; }
        public bool SchemaGen { get; set; }
        public bool SGDropTables { get; set; }
        public bool Transaction { get; set; }
        public string ConnectionString { get; set; }

        /// <summary>
        /// DataFile is cast to a file name, whereas the real component also takes a stream.
        /// CheckConstraints and Transaction are stored but never read.
        /// </summary>
        public void Execute(string SchemaFile, object DataFile)
        {
            TableStore store = new TableStore(ConnectionString);
            List<MappedElement> mapping = MappingSchema.Load(SchemaFile);
            Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
            foreach (MappedElement element in mapping)
            {
                tables[element.Table] = PrepareTable(store, element);
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = XMLFragment ? ConformanceLevel.Fragment : ConformanceLevel.Document;
            XmlDocument document = new XmlDocument();
            using (XmlReader reader = XmlReader.Create((string)DataFile, settings))
            {
                while (!reader.EOF)
                {
                    MappedElement element = reader.NodeType != XmlNodeType.Element ? null
                        : mapping.Find(mapped => mapped.Name == reader.LocalName && mapped.Namespace == reader.NamespaceURI);
                    if (element == null)
                    {
                        reader.Read();
                        continue;
                    }
                    DataTable table = tables[element.Table];
                    DataRow row = table.NewRow();
                    foreach (KeyValuePair<string, string> value in element.ReadRow((XmlElement)document.ReadNode(reader)))
                    {
                        row[value.Key] = value.Value;
                    }
                    table.Rows.Add(row);
                }
            }

            foreach (DataTable table in tables.Values)
            {
                store.Write(table);
            }
        }

        private DataTable PrepareTable(TableStore store, MappedElement element)
        {
            DataTable table = SGDropTables ? null : store.Read(element.Table);
            if (table == null)
            {
                if (!SchemaGen)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid object name '{0}'.", element.Table));
                }
                table = new DataTable(element.Table);
            }
            foreach (MappedField field in element.Fields)
            {
                if (SchemaGen && !table.Columns.Contains(field.Column))
                {
                    // Generated columns are all strings, whereas SQLXML's SchemaGen takes column
                    // types from the schema.
                    table.Columns.Add(field.Column, typeof(string));
                }
            }
            return table;
        }
    }
}
