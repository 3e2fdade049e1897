/*
 * Runs the library's SQL XML operations end to end against a freshly emptied store folder. It bulk
 * loads the shop data and prints query results before and after an updategram. It then loads a
 * queue and prints its row count before and after ClearQueue. Print writes each XmlReader result
 * out as one XML string.
 */
using System;
using System.IO;
using System.Xml;
using SqlServerStandIn;
using Zalmetia.Blueprint.SqlServer;

// Runs Zalmetia.Blueprint.SqlServer's bulk load, query, updategram and ClearQueue against the stand-in store in stubs/SqlXml.
// Usage: SqlServerExample.exe [store folder]
internal static class Program
{
    private static void Main(string[] args)
    {
        // A relative argument is resolved against the current directory, and the default is a
        // folder named store.
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "store");
        if (Directory.Exists(folder))
        {
            // The folder is deleted so that each run starts from an empty store.
            Directory.Delete(folder, true);
        }
        string connectionString = "Data Source=" + folder;
        // The schemas and data files are read from the executable's folder, not the current
        // directory.
        string input = AppDomain.CurrentDomain.BaseDirectory;
        string schema = Path.Combine(input, "Shop.xsd");
        SqlXml sqlXml = new SqlXml(connectionString);

        sqlXml.BulkLoad(schema, Path.Combine(input, "ShopData.xml"));
        Print("Rows loaded", sqlXml.Query("Shop", schema, null, "/Customer | /Order"));
        Print("Customers of Leeds", sqlXml.Query("Leeds", schema, null, "Customer[@City='Leeds']"));
        sqlXml.UpdateGram("Shop", schema, Path.Combine(input, "ShopUpdateGram.xml"));
        Print("Rows after the updategram", sqlXml.Query("Shop", schema, null, "/Customer | /Order"));

        // A second SqlXml on the same connection string loads the queue schema and data into the
        // same folder.
        new SqlXml(connectionString).BulkLoad(Path.Combine(input, "Queue.xsd"), Path.Combine(input, "QueueData.xml"));
        Console.WriteLine("Messages queued: " + new TableStore(connectionString).Read("OrderQueue").Rows.Count);
        ServiceBroker.ClearQueue(new StoreConnection(connectionString), "OrderQueue");
        Console.WriteLine("Messages left after ClearQueue: " + new TableStore(connectionString).Read("OrderQueue").Rows.Count);
    }

    private static void Print(string title, XmlReader result)
    {
        // MoveToContent leaves the initial state, where ReadOuterXml would return an empty string.
        result.MoveToContent();
        Console.WriteLine(title + ":");
        Console.WriteLine(result.ReadOuterXml());
    }
}
