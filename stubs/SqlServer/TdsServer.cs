// Stand-in for Microsoft SQL Server (the database server itself, which cannot run here). It
// speaks as much of the TDS protocol as Mono's System.Data.SqlClient uses: pre-login without
// encryption, login (any user), SQL batches, RPC calls of stored procedures, transactions and
// bulk copy. Every answer comes from a data folder of DataSet XML files (written with their
// schema):
//   <procedure>.<first parameter's value>.xml, else <procedure>.xml  answers a procedure call;
//   <table>.xml                    answers a SELECT that reads that table or view first, and gives
//                                  its columns to a bulk copy into it;
//   in such a file, a table named "OutputParameters" (one row) holds output parameter values by
//   parameter name and the return status in a column "ReturnValue"; a table named "Error"
//   (Number, Message, optionally State) makes the call fail with that SQL error; every other
//   table is a result set.
// A batch of SET options followed by a SELECT answers as that SELECT.
// Other batches (DDL, DML, SET) succeed with no rows; CREATE TABLE is remembered for bulk copies.
// Every call is appended to the log file, one line each; bulk-copied rows one line per row.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string dataFolder;
        private readonly string logPath;
        private readonly object logLock = new object();
        private readonly Dictionary<string, List<KeyValuePair<string, TdsType>>> createdTables =
            new Dictionary<string, List<KeyValuePair<string, TdsType>>>(StringComparer.OrdinalIgnoreCase);
        private long transactionCounter;

        public TdsServer(int port, string dataFolder, string logPath)
        {
            this.dataFolder = dataFolder;
            this.logPath = logPath;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        internal void Log(string line)
        {
            lock (logLock)
                File.AppendAllText(logPath, line.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Session session = new Session(this);
                try
                {
                    while (true)
                    {
                        int type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null) return;
                        byte[] reply = session.Handle(type, message);
                        WriteMessage(stream, reply);
                    }
                }
                catch (ObjectDisposedException) { }
                catch (Exception ex)
                {
                    // The connection is dropped, as SQL Server does on a malformed request.
                    Log("FAILED " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(stream, header, 8)) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private static void WriteMessage(Stream stream, byte[] reply)
        {
            const int maxBody = 4096 - 8;
            byte packetId = 1;
            int offset = 0;
            do
            {
                int size = Math.Min(maxBody, reply.Length - offset);
                bool last = offset + size >= reply.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(reply, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < reply.Length);
            stream.Flush();
        }

        internal DataSet LoadAnswer(string name)
        {
            string path = Path.Combine(dataFolder, name + ".xml");
            if (!File.Exists(path)) return null;
            DataSet data = new DataSet();
            data.ReadXml(path, XmlReadMode.ReadSchema);
            return data;
        }

        internal void RememberTable(string name, List<KeyValuePair<string, TdsType>> columns)
        {
            lock (createdTables)
                createdTables[name] = columns;
        }

        internal List<KeyValuePair<string, TdsType>> TableColumns(string name)
        {
            lock (createdTables)
            {
                List<KeyValuePair<string, TdsType>> columns;
                if (createdTables.TryGetValue(name, out columns)) return columns;
            }
            DataSet data = LoadAnswer(name);
            if (data == null || data.Tables.Count == 0) return null;
            DataTable table = data.Tables[0];
            return table.Columns.Cast<DataColumn>()
                .Select(c => new KeyValuePair<string, TdsType>(c.ColumnName, TdsType.ForClr(c.DataType, table, c.Ordinal))).ToList();
        }

        internal byte[] NewTransaction()
        {
            return BitConverter.GetBytes(Interlocked.Increment(ref transactionCounter));
        }
    }

    /// <summary>An SQL error an answer file names, sent back as the call's error.</summary>
    internal sealed class SqlErrorAnswer : Exception
    {
        public readonly int Number, State;
        public SqlErrorAnswer(int number, string message, int state = 1) : base(message) { Number = number; State = state; }
    }
}
