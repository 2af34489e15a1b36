// Stand-in for the logistics web service that CeAssistant.pdayanshi.pdaYanShi calls: a small
// SOAP 1.1 server (document/literal, namespace http://tempuri.org/) at
// http://127.0.0.1:PORT/Services/pdaYanShi.asmx, doing the ten operations on in-memory tables.
// The phones' cloud ids and the PDAs' configuration come from pdaYanShi.xml beside it.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace pdaYanShiServer
{
    public class Server
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Ns = "http://tempuri.org/";

        readonly HttpListener listener = new HttpListener();
        readonly DataTable scans = Table("scanLog", "barcode", "bz", "time");
        readonly DataTable items = Table("baseItem", "barcode", "send_gongsi", "send_addr", "send_people", "send_phone",
            "rec_gongsi", "rec_addr", "rec_people", "rec_phone", "number", "fukuan", "money");
        readonly DataTable cloudLogs = Table("cloudLog", "cloud_id", "barcode", "num", "time");
        readonly DataTable clouds = Table("cloud", "phone", "cloud_id", "name");
        readonly DataTable pdas = Table("pda_peizhi", "mac", "code", "module", "before", "after", "tab", "enter");

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]));
            Console.WriteLine("pdaYanShi on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public string Url { get; private set; }

        /// <summary>Starts answering on 127.0.0.1:port.</summary>
        public Server(int port)
        {
            XmlDocument data = new XmlDocument();
            data.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdaYanShi.xml"));
            Fill(clouds, data.SelectNodes("/data/cloud"));
            Fill(pdas, data.SelectNodes("/data/pda"));
            Url = "http://127.0.0.1:" + port + "/Services/pdaYanShi.asmx";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/Services/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        static DataTable Table(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string c in columns) table.Columns.Add(c);
            return table;
        }

        static void Fill(DataTable table, XmlNodeList rows)
        {
            foreach (XmlElement row in rows)
                table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => (object)row.GetAttribute(c.ColumnName)).ToArray());
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string reply;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    XmlElement call = (XmlElement)request.GetElementsByTagName("Body", Soap)[0].FirstChild;
                    while (call == null || call.NodeType != XmlNodeType.Element) call = (XmlElement)call.NextSibling;
                    reply = Envelope(w => Answer(call, w));
                    context.Response.StatusCode = 200;
                }
                catch (Exception ex)
                {
                    reply = Envelope(w =>
                    {
                        w.WriteStartElement("soap", "Fault", Soap);
                        w.WriteElementString("faultcode", "soap:Server");
                        w.WriteElementString("faultstring", ex.Message);
                        w.WriteEndElement();
                    });
                    context.Response.StatusCode = 500;
                }
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static string Envelope(Action<XmlWriter> body)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { Encoding = Encoding.UTF8 }))
            {
                w.WriteStartElement("soap", "Envelope", Soap);
                w.WriteStartElement("soap", "Body", Soap);
                body(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return text.ToString();
        }

        static string Arg(XmlElement call, string name)
        {
            XmlElement e = call[name, Ns];
            return e == null ? "" : e.InnerText;
        }

        /// <summary>Does one operation and writes its OpResponse/OpResult.</summary>
        void Answer(XmlElement call, XmlWriter w)
        {
            string op = call.LocalName;
            object result;
            lock (this)
            {
                switch (op)
                {
                    case "HelloWorld":
                        result = "Hello World " + Arg(call, "id");
                        break;
                    case "wuliuScan":
                        result = Arg(call, "barcode") != "";
                        if ((bool)result) scans.Rows.Add(Arg(call, "barcode"), Arg(call, "bz"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        break;
                    case "GetLogByCode":
                        result = Select(scans, "barcode", Arg(call, "barcode"));
                        break;
                    case "add_baseItem":
                        XmlElement item = call["newItem", Ns];
                        string barcode = item == null ? "" : Arg(item, "barcode");
                        result = barcode != "" && Select(items, "barcode", barcode).Rows.Count == 0;
                        if ((bool)result)
                            items.Rows.Add(items.Columns.Cast<DataColumn>().Select(c => (object)Arg(item, c.ColumnName)).ToArray());
                        break;
                    case "getBaseInfo":
                        result = Select(items, "barcode", Arg(call, "barcode"));
                        break;
                    case "get_cloudid":
                        DataTable ids = Select(clouds, "phone", Arg(call, "phone"));
                        result = ids.Rows.Count > 0 ? (string)ids.Rows[0]["cloud_id"] : "";
                        break;
                    case "add_cloudLogById":
                        result = Select(clouds, "cloud_id", Arg(call, "nid")).Rows.Count > 0 && Arg(call, "barcode") != "";
                        if ((bool)result)
                            cloudLogs.Rows.Add(Arg(call, "nid"), Arg(call, "barcode"), int.Parse(Arg(call, "num")), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        break;
                    case "get_cloudlog":
                        // the newest num logs of the cloud id
                        DataTable logs = Select(cloudLogs, "cloud_id", Arg(call, "cloud_id"));
                        int count = int.Parse(Arg(call, "num"));
                        for (int i = 0; i < logs.Rows.Count - count; ) logs.Rows.RemoveAt(0);
                        result = logs;
                        break;
                    case "get_dt_cloudid":
                        result = Select(clouds, "phone", Arg(call, "phone"));
                        break;
                    case "get_pda_peizhi":
                        string key = Arg(call, "macOrCode");
                        DataTable found = Select(pdas, "mac", key);
                        result = found.Rows.Count > 0 ? found : Select(pdas, "code", key);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown operation " + op);
                }
            }
            w.WriteStartElement(op + "Response", Ns);
            w.WriteStartElement(op + "Result", Ns);
            if (result is DataTable)
                ((System.Xml.Serialization.IXmlSerializable)result).WriteXml(w);
            else
                w.WriteString(result is bool ? ((bool)result ? "true" : "false") : (string)result);
            w.WriteEndElement();
            w.WriteEndElement();
        }

        static DataTable Select(DataTable table, string column, string value)
        {
            DataTable rows = table.Clone();
            foreach (DataRow row in table.Rows)
                if ((string)row[column] == value) rows.ImportRow(row);
            return rows;
        }
    }
}
