using System;
using System.Configuration;
using System.IO;
using SqlServerStandIn;
using Xunit;

// the tests share one database and System.Web's process-wide state: they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace altaTec.Tests
{
    /// <summary>
    /// A fresh test database from db/ and tests/data, made once for the tests of the "db" collection.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            TestHost.Context();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "db")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string cs = ConfigurationManager.ConnectionStrings["system"].ConnectionString;
            SqlScript.CreateDatabase(cs, true);
            SqlScript.Run(cs, Path.Combine(root, "db/tables.sql"));
            SqlScript.Run(cs, Path.Combine(root, "db/procedures.sql"));
            string[] files = Directory.GetFiles(Path.Combine(root, "tests/data"), "*.sql");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                SqlScript.Run(cs, file);
            }
        }
    }

    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
