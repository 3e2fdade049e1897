/*
 * Works with SQL Server data as XML through SQLXML. Updategrams and XPath queries go through
 * SqlXmlCommand against an annotated mapping schema, and bulk loads go through the SQLXML Bulk
 * Load COM class. Every operation uses the connection string fixed at construction. The file-path
 * and XmlDocument updategram overloads both funnel into the stream overload.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Data.SqlXml;
using SQLXMLBULKLOADLib;

namespace Zalmetia.Blueprint.SqlServer
{
    public class SqlXml
    {
        /// <summary>
        /// Handed unchanged to every SqlXmlCommand and to the bulk loader.
        /// </summary>
        private readonly string _connectionString;

        public SqlXml(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void UpdateGram(string rootTag, string mappingSchemaFilePath, string xmlFilePath)
        {
            using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
            {
                UpdateGram(rootTag, mappingSchemaFilePath, fileStream);
            }
        }

        public void UpdateGram(string rootTag, string mappingSchemaFilePath, XmlDocument xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException("xml");
            }

            using (MemoryStream stream = new MemoryStream())
            {
                xml.Save(stream);
                // Saving leaves the position at the end of the stream, so it is rewound to let the
                // command read the document from its start.
                stream.Position = 0;

                UpdateGram(rootTag, mappingSchemaFilePath, stream);
            }
        }

        public void UpdateGram(string rootTag, string mappingSchemaFilePath, Stream xml)
        {
            SqlXmlCommand command = new SqlXmlCommand(_connectionString);
            command.RootTag = rootTag;
            // The command reads the updategram from this stream, and the caller keeps ownership of
            // it.
            command.CommandStream = xml;
            command.CommandType = SqlXmlCommandType.UpdateGram;
            command.SchemaPath = mappingSchemaFilePath;

            command.ExecuteNonQuery();
        }

        public XmlReader Query(string rootTag, string mappingSchemaFilePath, string namespaces, string xpath)
        {
            SqlXmlCommand command = new SqlXmlCommand(_connectionString);
            command.RootTag = rootTag;
            command.Namespaces = namespaces;
            command.CommandText = xpath;
            command.CommandType = SqlXmlCommandType.XPath;
            command.SchemaPath = mappingSchemaFilePath;

            // The caller must close the returned reader.
            return command.ExecuteXmlReader();
        }

        public void BulkLoad(string mappingSchemaFilePath, string xmlFilePath)
        {
            SQLXMLBulkLoad4Class bulkLoad = new SQLXMLBulkLoad4Class();
            bulkLoad.CheckConstraints = true;
            // Treats the input as a fragment, so it may have several top-level elements.
            bulkLoad.XMLFragment = true;
            // Tables described by the mapping schema are created before loading, and with
            // SGDropTables off, tables that already exist are kept.
            bulkLoad.SchemaGen = true;
            bulkLoad.SGDropTables = false;
            // The load is not run as one transaction.
            bulkLoad.Transaction = false;
            bulkLoad.ConnectionString = _connectionString;

            bulkLoad.Execute(mappingSchemaFilePath, xmlFilePath);
        }
    }
}
