// Stand-in for a SqlConnection to a SQL Server with Service Broker queues: a queue is a table of the
// store with a message_body column, and RECEIVE takes its oldest message off it.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class StoreConnection : DbConnection
    {
        private ConnectionState _state = ConnectionState.Closed;

        public StoreConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return ""; } }
        public override string ServerVersion { get { return "stand-in"; } }
        public override ConnectionState State { get { return _state; } }

        /// <summary>
        /// Only the state changes; no server is contacted.
        /// </summary>
        public override void Open()
        {
            _state = ConnectionState.Open;
        }

        public override void Close()
        {
            _state = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StoreCommand(this);
        }
    }

    public class StoreCommand : DbCommand
    {
        private readonly StoreConnection _connection;

        public StoreCommand(StoreConnection connection)
        {
            _connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return _connection; } set { throw new NotSupportedException(); } }
        protected override DbParameterCollection DbParameterCollection { get { throw new NotSupportedException(); } }
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Answers RECEIVE CAST([message_body] AS XML) FROM queue with the oldest message, or null
        /// when the queue is empty.
        /// </summary>
        public override object ExecuteScalar()
        {
            if (_connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            // Only this one RECEIVE form is understood, unlike SqlCommand. Any other text throws
            // NotSupportedException, as do ExecuteNonQuery and data readers. The taken message is
            // written back out of the queue at once, with no transaction around it.
            Match receive = Regex.Match(CommandText, @"^RECEIVE CAST\(\[message_body\] AS XML\) FROM (.+?);?$", RegexOptions.IgnoreCase);
            if (!receive.Success)
            {
                throw new NotSupportedException(CommandText);
            }
            TableStore store = new TableStore(_connection.ConnectionString);
            DataTable queue = store.ReadExisting(receive.Groups[1].Value);
            if (queue.Rows.Count == 0)
            {
                return null;
            }
            object body = queue.Rows[0]["message_body"];
            queue.Rows.RemoveAt(0);
            store.Write(queue);
            return body;
        }

        public override void Cancel()
        {
        }

        public override int ExecuteNonQuery()
        {
            throw new NotSupportedException();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotSupportedException();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            throw new NotSupportedException();
        }
    }
}
