/*
 * Runs the pdaYanShi client over HTTP against a local pdaYanShiServer.Server that is started fresh
 * for each test instance and stopped in Dispose. The data each test reads back comes from its own
 * calls or from records the server already holds, such as the cloud ids and the PDA settings.
 * Results come back as DataTables, which Column flattens to strings so they can be compared as
 * arrays.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CeAssistant.pdayanshi;
using Xunit;

namespace CeAssistant.Tests
{
    /// <summary>The pdaYanShi client against the stand-in server on a free loopback port.</summary>
    public class ServiceTests : IDisposable
    {
        readonly pdaYanShiServer.Server server;
        readonly pdaYanShi client;

        public ServiceTests()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped at
            // once so the server can bind that number itself.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = new pdaYanShiServer.Server(port);
            client = new pdaYanShi { Url = server.Url };
        }

        public void Dispose()
        {
            server.Stop();
        }

        static string[] Column(DataTable table, string column)
        {
            // Every value is compared as its ToString form. On a table with no rows the column is
            // never touched.
            return table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void ScansComeBackAsTheBarcodesLog()
        {
            Assert.Equal("Hello World pda7", client.HelloWorld("pda7"));
            Assert.True(client.wuliuScan("SF1001", "in"));
            Assert.True(client.wuliuScan("SF1002", "in"));
            Assert.True(client.wuliuScan("SF1001", "out"));
            // An empty code is refused.
            Assert.False(client.wuliuScan("", "in"));
            DataTable log = client.GetLogByCode("SF1001");
            // The log lists the scans for one code in the order they were sent, with the bz value
            // of each.
            Assert.Equal(new[] { "in", "out" }, Column(log, "bz"));
            Assert.Empty(Column(client.GetLogByCode("SF9999"), "bz"));
        }

        [Fact]
        public void ItemsAreStoredOnce()
        {
            baseItem item = new baseItem { barcode = "YT2001", send_people = "王", rec_phone = "13800000009", number = 3, money = 12.5f };
            Assert.True(client.add_baseItem(item));
            // Adding the same barcode a second time answers false, and the table still holds one
            // row.
            Assert.False(client.add_baseItem(item));
            DataTable info = client.getBaseInfo("YT2001");
            Assert.Equal(1, info.Rows.Count);
            Assert.Equal("王", info.Rows[0]["send_people"]);
            // Numeric fields come back as text, so 3 reads "3" and 12.5f reads "12.5".
            Assert.Equal("3", info.Rows[0]["number"]);
            Assert.Equal("12.5", info.Rows[0]["money"]);
            Assert.Equal(0, client.getBaseInfo("YT0000").Rows.Count);
        }

        [Fact]
        public void CloudIdsLogsAndPdaConfig()
        {
            Assert.Equal("CL1001", client.get_cloudid("13800000001"));
            // An unknown phone number answers with an empty string, not null.
            Assert.Equal("", client.get_cloudid("10000000000"));
            Assert.Equal(new[] { "CL1001", "CL1002" }, Column(client.get_dt_cloudid("13800000001"), "cloud_id"));

            Assert.True(client.add_cloudLogById("CL2001", "EMS1", 2));
            Assert.True(client.add_cloudLogById("CL2001", "EMS2", 5));
            Assert.True(client.add_cloudLogById("CL1001", "EMS3", 1));
            Assert.False(client.add_cloudLogById("CL9999", "EMS4", 1));
            Assert.Equal(new[] { "EMS1", "EMS2" }, Column(client.get_cloudlog("10", "CL2001"), "barcode"));
            // With a first argument of 1, only one row comes back, the one added with 5.
            Assert.Equal(new[] { "5" }, Column(client.get_cloudlog("1", "CL2001"), "num"));

            // The lookup accepts a device address and gives its code, or a code and gives its
            // module.
            Assert.Equal(new[] { "PDA002" }, Column(client.get_pda_peizhi("00:1A:2B:3C:4D:5F"), "code"));
            Assert.Equal(new[] { "RFID_UHF" }, Column(client.get_pda_peizhi("PDA002"), "module"));
            Assert.Equal(0, client.get_pda_peizhi("PDA404").Rows.Count);
        }

        [Fact]
        public void BeginEndCallsAnswerAsTheSyncOnes()
        {
            // A null callback and state are passed, and EndwuliuScan blocks until the answer
            // arrives.
            IAsyncResult call = client.BeginwuliuScan("JD3001", "async", null, null);
            Assert.True(client.EndwuliuScan(call));
            call = client.BeginGetLogByCode("JD3001", null, null);
            Assert.Equal(new[] { "async" }, Column(client.EndGetLogByCode(call), "bz"));
        }
    }
}
