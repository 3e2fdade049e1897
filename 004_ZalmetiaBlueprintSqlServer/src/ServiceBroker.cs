/*
 * Empties a SQL Server Service Broker queue by running RECEIVE over and over until a pass returns
 * no rows, discarding each message body. The string overload builds and disposes its own
 * connection. The connection overload opens and closes the given connection once per pass, so it
 * always ends closed, even if it was open on entry.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Zalmetia.Blueprint.SqlServer
{
    public static class ServiceBroker
    {
        public static void ClearQueue(string databaseConnectionString, string queueName)
        {
            using (IDbConnection connection = new SqlConnection(databaseConnectionString))
            {
                ClearQueue(connection, queueName);
            }
        }

        public static void ClearQueue(IDbConnection connection, string queueName)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // With neither TOP nor WAITFOR, each RECEIVE removes whatever messages it returns and
            // comes back with an empty result at once when the queue is empty.
            string selectCommand = string.Format(
                CultureInfo.CurrentCulture,
                "RECEIVE CAST([message_body] AS XML) FROM {0};",
                queueName);

            var done = false;
            while (!done)
            {
                try
                {
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = selectCommand;

                        var result = command.ExecuteScalar();
                        // ExecuteScalar gives null only when no row came back. A message with a
                        // null body yields DBNull instead, so draining goes on.
                        if (result == null)
                        {
                            done = true;
                        }
                    }

                    connection.Close();
                }
                finally
                {
                    // After an exception, the connection is closed here and the exception ends the
                    // loop.
                    if (connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                }
            }
        }
    }
}
