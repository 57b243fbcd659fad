/*
 * Tests DatabaseProvider against a separate SqlServer.exe process run under mono on a free
 * loopback port, with a new .db file in the temp folder. The constructor starts the process,
 * creates the table Docs and fills it. Each test then connects with the resulting connection
 * string, and Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Telmevio.Common;
using Telmevio.DocuwareExporterPlatform;
using Xunit;

namespace Telmevio.Tests
{
    /// <summary>
    /// DatabaseProvider through SqlConnection against the SQL Server stand-in on a SQLite file.
    /// </summary>
    public class SqlServerTests : IDisposable
    {
        private readonly Process _server;

        public SqlServerTests()
        {
            _server = Start(out var connectionString);
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Starts the stand-in on a free port with a new database holding the table Docs.
        /// </summary>
        public static Process Start(out string connectionString)
        {
            // Port 0 lets the operating system choose a free port; its number is read, and the
            // listener is stopped so the server process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var database = Path.Combine(Path.GetTempPath(), "sql-" + Guid.NewGuid().ToString("N") + ".db");
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe") + "\" " + port + " \"" + database + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // Waits for the process's first output line before the first connection is opened.
            server.StandardOutput.ReadLine();
            // Pooling=false keeps no pooled connections open between calls.
            connectionString = "Server=127.0.0.1," + port + ";User Id=sa;Password=any;Encrypt=false;Pooling=false";
            var provider = new DatabaseProvider(connectionString);
            // SQLite returns INTEGER as Int64 and REAL as double, which is why the test expects 4L
            // and 40.5.
            provider.ExecuteCommand("CREATE TABLE Docs (DWDOCID INTEGER, NAME TEXT, AMOUNT REAL)");
            // Document 5 gets a NULL AMOUNT, which reads back as DBNull.Value.
            provider.ExecuteCommand("INSERT INTO Docs VALUES (2, 'Smith', 20.5), (4, 'Smith', 40.5), (5, 'Miller', NULL)");
            return server;
        }

        public string ConnectionString { get; }

        public void Dispose()
        {
            // Only the process is stopped; the database file in the temp folder is left in place.
            _server.Kill();
        }

        [Fact]
        public void QueriesReturnRowsOrNullAndTakeParameters()
        {
            var provider = new DatabaseProvider(ConnectionString);
            var table = provider.GetDataTable("SELECT DWDOCID, NAME, AMOUNT FROM Docs ORDER BY DWDOCID");
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal(4L, table.Rows[1]["DWDOCID"]);
            Assert.Equal("Smith", table.Rows[1]["NAME"]);
            Assert.Equal(40.5, table.Rows[1]["AMOUNT"]);
            Assert.Equal(DBNull.Value, table.Rows[2]["AMOUNT"]);
            // A query that finds no rows returns null, not an empty table.
            Assert.Null(provider.GetDataTable("SELECT * FROM Docs WHERE NAME = 'nobody'"));

            provider.ExecuteCommand("UPDATE Docs SET NAME = @name WHERE DWDOCID = @id", new Dictionary<string, object> { { "@name", "Jones" }, { "@id", 5 } });
            // In SQLite, AMOUNT IS @amount with DBNull.Value matches the NULL amount, where =
            // would not.
            var found = provider.GetDataTable("SELECT NAME FROM Docs WHERE DWDOCID = @id AND AMOUNT IS @amount", new Dictionary<string, object> { { "@id", 5 }, { "@amount", DBNull.Value } });
            Assert.Equal("Jones", found.Rows.Cast<System.Data.DataRow>().Single()["NAME"]);

            // Server errors arrive as SqlException, carrying the SQLite message text.
            var error = Assert.Throws<SqlException>(() => provider.GetDataTable("SELECT * FROM Missing"));
            Assert.Contains("no such table", error.Message);
        }
    }
}
