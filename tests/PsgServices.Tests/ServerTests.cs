/*
 * Integration tests against the live ODBC database named by PSG_CONNECTION. Each test gets a new
 * instance, so the constructor makes a unique temporary root with dir, sql and work_ folders,
 * recreates customer with rows A1 (amount 10) and B2 (amount 3), builds a Server on root/dir and
 * sets the static PsgGuid to g1. Exports are read back from work_/g1.xml by Exported, and the
 * database is checked directly through Scalar. Parallel runs are off because every test rebuilds
 * the same table and sets static Server state.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Xml.Serialization;
using PsgServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PsgServices.Tests
{
    public class ServerTests
    {
        static readonly string Connection = Environment.GetEnvironmentVariable("PSG_CONNECTION");
        /// <summary>
        /// Format N gives 32 hex digits without hyphens, so each instance's root is distinct.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "psgtests-" + Guid.NewGuid().ToString("N"));
        readonly Server server;

        public ServerTests()
        {
            foreach (string dir in new[] { "dir", "sql", "work_" })
                Directory.CreateDirectory(Path.Combine(root, dir));
            Scalar("drop table if exists customer; create table customer(code varchar primary key, name varchar, amount numeric); insert into customer values ('A1','Alpha',10),('B2','Beta',3)");
            server = new Server(Path.Combine(root, "dir"));
            Server.PsgGuid = "g1";
        }

        [Fact]
        public void LoadDataTableExportsRowsNarrowedByFilters()
        {
            server.LoadDataTable("customer", "code", new object[] { "'null'" }, Connection);
            Assert.Equal(2, Exported().Rows.Count);
            Assert.True(File.Exists(Path.Combine(root, "work_", "g1.xsd")));

            // SqlConnection.filters skips the empty entry and appends amount > 5 with and, so only
            // A1 (10) passes and B2 (3) does not.
            server.LoadDataTable("customer", "code", new object[] { "'null'", "", "amount > 5" }, Connection);
            DataTable dt = Exported();
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("A1", dt.Rows[0]["code"]);

            // A quoted key instead of 'null' narrows the export to that one row.
            server.LoadDataTable("customer", "code", new object[] { "'B2'" }, Connection);
            dt = Exported();
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("B2", dt.Rows[0]["code"]);
        }

        [Fact]
        public void LoadDataSetFallsBackToDefaultExportOnlyForNullKey()
        {
            server.LoadDataSet("customer", "code", new object[] { "'null'" }, Connection);
            Assert.Equal(2, Exported().Rows.Count);

            // Deleting the export first lets the last assertion show that LoadList wrote no file
            // for a key other than null.
            File.Delete(Path.Combine(root, "work_", "g1.xml"));
            server.obj = new PsgHost.Host();
            string messages = HostTests.Messages(() => server.LoadList("customer", "code", new object[] { "'A1'" }, Connection));
            Assert.Contains("Class 'customer' not found.", messages);
            Assert.False(File.Exists(Path.Combine(root, "work_", "g1.xml")));
        }

        [Fact]
        public void LoadEntityExportsQuery()
        {
            server.mainConnection = Connection;
            // amount < 5 keeps only B2, whose amount is 3; the test reads the result from q.xml in
            // work_.
            server.psgDataTable.LoadEntity("customer", "select code from customer where amount < 5", null, Server.WorkDirectory + "q");
            DataTable dt = Exported("q");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("B2", dt.Rows[0]["code"]);
        }

        [Fact]
        public void SaveInsertsAndUpdatesRows()
        {
            server.LoadDataTable("customer", "code", new object[] { "'null'" }, Connection);
            DataTable dt = Exported();
            dt.Rows[0]["name"] = "Changed";
            // Values follow the column order code, name, amount.
            dt.Rows.Add("C3", "Gamma", 7);
            server.Serialize(dt, Server.SqlDirectory + "s1");

            server.obj = new PsgHost.Host();
            // An empty capture means save wrote nothing to standard error.
            Assert.Equal("", HostTests.Messages(() => server.save(1, "customer", "s1", Connection)));

            Assert.Equal("Gamma", Scalar("select name from customer where code = 'C3'"));
            // Row 0's code is read back rather than assumed, so the check holds whichever row came
            // first.
            Assert.Equal("Changed", Scalar("select name from customer where code = '" + dt.Rows[0]["code"] + "'"));
        }

        [Fact]
        public void RunCommandPsgDevUpdatesDeletesAndReportsErrors()
        {
            server.mainConnection = Connection;
            Assert.Equal("OK", server.RunCommandPsgDev("updatefield#'customer','code','A1','name','Zeta'", null));
            Assert.Equal("Zeta", Scalar("select name from customer where code = 'A1'"));

            Assert.Equal("OK", server.RunCommandPsgDev("deleterecord#'customer','code','A1'", null));
            // Convert.ToInt64 accepts whatever numeric type the driver returns for count(*); only
            // B2 is left.
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from customer")));

            Assert.Equal("OK", server.RunCommandPsgDev("insert1#'customer','code','D4'", null));
            Assert.Equal("D4", Scalar("select code from customer where code = 'D4'"));

            // A failing command returns error text naming the missing table instead of OK.
            Assert.Contains("nosuchtable", server.RunCommandPsgDev("deleterecord#'nosuchtable','code','A1'", null));
        }

        DataTable Exported(string name = "g1")
        {
            using (FileStream fs = File.OpenRead(Path.Combine(root, "work_", name + ".xml")))
                return (DataTable)new XmlSerializer(typeof(DataTable)).Deserialize(fs);
        }

        static object Scalar(string sql)
        {
            using (OdbcConnection conn = new OdbcConnection(Connection))
            {
                conn.Open();
                return new OdbcCommand(sql, conn).ExecuteScalar();
            }
        }
    }
}
