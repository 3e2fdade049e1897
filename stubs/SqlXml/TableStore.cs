// Stand-in for a SQL Server database: the connection string's Data Source names a folder, and each
// table is a DataTable kept in the XML file <table>.xml in that folder.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace SqlServerStandIn
{
    public class TableStore
    {
        private readonly string _folder;

        public TableStore(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            _folder = (string)builder["Data Source"];
            Directory.CreateDirectory(_folder);
        }

        /// <summary>The table, or null where it does not exist.</summary>
        public DataTable Read(string tableName)
        {
            string path = PathOf(tableName);
            if (!File.Exists(path))
            {
                return null;
            }
            DataTable table = new DataTable();
            table.ReadXml(path);
            return table;
        }

        public DataTable ReadExisting(string tableName)
        {
            DataTable table = Read(tableName);
            if (table == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid object name '{0}'.", tableName));
            }
            return table;
        }

        public void Write(DataTable table)
        {
            table.WriteXml(PathOf(table.TableName), XmlWriteMode.WriteSchema);
        }

        private string PathOf(string tableName)
        {
            return Path.Combine(_folder, tableName.Replace("[", "").Replace("]", "") + ".xml");
        }
    }
}
