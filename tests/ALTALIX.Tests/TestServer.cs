/*
 * Runs an in-process TDS server over a new temporary SQLite data file loaded with the schema and
 * then the test rows. It gives tests connection strings and open connections, and runs
 * administrative statements against it. Dispose stops the server and deletes the file. Test
 * parallelization is turned off for the whole assembly, so only one test at a time uses a server,
 * the handheld and the shared settings.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALTALIX.Tests
{
    /// <summary>A SQL Server stand-in in this process, on a fresh data file with the schema and the test rows.</summary>
    public sealed class TestServer : IDisposable
    {
        public const string Database = "WMS", Login = "wms", Password = "secret";

        /// <summary>
        /// A new file for each instance means every test starts from only the schema and the test
        /// rows.
        /// </summary>
        private readonly string m_strDataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");

        public TestServer(int intPort = 0)
        {
            // The path climbs five levels from the build output to reach the repository root.
            // Schema.sql is listed before TestData.sql because the rows need their tables. The
            // default port of 0 leaves the port to TdsServer, which reports it back through Port.
            string strRoot = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..");
            Server = new TdsServer(intPort, Database, Login, Password, new SqlEngine(m_strDataFile, new[] {
                Path.Combine(strRoot, "src", "Database", "Schema.sql"), Path.Combine(AppContext.BaseDirectory, "Data", "TestData.sql") }));
        }

        public TdsServer Server { get; }

        /// <summary>
        /// Port 1433 is SQL Server's default, so it is left out of the server name. Any other port
        /// is appended after a comma, for example "localhost,50123".
        /// </summary>
        public string ServerName => Server.Port == 1433 ? "localhost" : "localhost," + Server.Port;

        /// <summary>
        /// The password parameter lets a test build a connection string with a different password.
        /// </summary>
        public string ConnectionString(string strPassword = Password) =>
            new SqlConnectionStringBuilder { DataSource = ServerName, InitialCatalog = Database, UserID = Login, Password = strPassword }.ConnectionString;

        public SqlConnection Open()
        {
            // The caller owns the opened connection and must dispose of it.
            var connection = new SqlConnection(ConnectionString());
            connection.Open();
            return connection;
        }

        /// <summary>Runs a statement on the server, as its administrator would.</summary>
        public void Execute(string strSql, params SqlParameter[] parameters)
        {
            using SqlConnection connection = Open();
            using var command = new SqlCommand(strSql, connection);
            command.Parameters.AddRange(parameters);
            // Values passed as parameters, such as JSON text, reach the server without being
            // written into the SQL text.
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            // The server is disposed before the delete so that it no longer holds the data file.
            Server.Dispose();
            File.Delete(m_strDataFile);
        }
    }
}
