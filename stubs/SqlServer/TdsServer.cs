// Stand-in for Microsoft SQL Server, for development and tests. It speaks enough of TDS 7.4 for
// System.Data.SqlClient (PRELOGIN without encryption, LOGIN7 without checking credentials, SQL
// batches and sp_executesql calls) and hands the SQL on to SQLite, which does the real work.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves each connection on its own thread, with its own SQLite
    /// connection to the database file, attached as dbo so that dbo.X and [dbo].[X] name a table.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        const int PacketSize = 4096;

        // LCID 1033, case-insensitive, sort order 52: SQL_Latin1_General_CP1_CI_AS.
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpListener listener;
        readonly string dbFile;

        TdsServer(int port, string dbFile)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.dbFile = dbFile;
        }

        /// <summary>The port listened on; a start on port 0 takes a free one.</summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Runs each script once, in order, then listens until the server is disposed.
        /// </summary>
        public static TdsServer Start(int port, string dbFile, params string[] scripts)
        {
            var server = new TdsServer(port, dbFile);
            using (var db = server.OpenDatabase())
            {
                foreach (var script in scripts)
                {
                    using var command = db.CreateCommand();
                    command.CommandText = File.ReadAllText(script);
                    command.ExecuteNonQuery();
                }
            }
            server.listener.Start();
            new Thread(server.AcceptLoop) { IsBackground = true }.Start();
            return server;
        }

        public void Dispose() => listener.Stop();

        SqliteConnection OpenDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using var attach = db.CreateCommand();
            attach.CommandText = "ATTACH DATABASE $file AS dbo";
            attach.Parameters.AddWithValue("$file", dbFile);
            attach.ExecuteNonQuery();
            return db;
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // the listener was stopped
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var db = OpenDatabase())
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] message = ReadMessage(stream, out byte type);
                        switch (type)
                        {
                            case 0x12: // PRELOGIN
                                WriteMessage(stream, Prelogin());
                                break;
                            case 0x10: // LOGIN7
                                WriteMessage(stream, Login(message));
                                break;
                            case 0x01: // SQL batch
                            case 0x03: // RPC
                                WriteMessage(stream, Query.Answer(db, message, type == 0x03));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                    // the client closed the connection
                }
            }
        }

        /// <summary>
        /// Reads packets until the one whose status marks the end of the message, and joins their
        /// payloads.
        /// </summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var payload = new byte[(header[2] << 8 | header[3]) - header.Length];
                stream.ReadExactly(payload);
                message.Write(payload);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        /// <summary>
        /// Sends a reply as tabular-result packets of at most PacketSize bytes each.
        /// </summary>
        static void WriteMessage(Stream stream, byte[] data)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet);
                offset += length;
            } while (offset < data.Length);
        }

        /// <summary>
        /// VERSION at offset 11 (6 bytes) and ENCRYPTION at 17 (1 byte, 2: not supported, so
        /// nothing is encrypted), after the option list's terminator.
        /// </summary>
        static byte[] Prelogin()
        {
            return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 };
        }

        /// <summary>
        /// Accepts any login: the database asked for, the collation and the packet size, then
        /// LOGINACK for TDS 7.4 and DONE.
        /// </summary>
        static byte[] Login(byte[] login)
        {
            // The database name's offset and length in characters stand at bytes 68 and 70.
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), 2 * BitConverter.ToUInt16(login, 70));
            var reply = new TokenWriter();
            reply.Token(0xE3, t => { t.Write((byte)1); t.BVarChar(database); t.BVarChar("master"); });
            reply.Token(0xE3, t => { t.Write((byte)7); t.Write((byte)Collation.Length); t.Write(Collation); t.Write((byte)0); });
            reply.Token(0xE3, t => { t.Write((byte)4); t.BVarChar(PacketSize.ToString()); t.BVarChar(PacketSize.ToString()); });
            reply.Token(0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 }); t.BVarChar("SQL Server stand-in"); t.Write(new byte[] { 16, 0, 0, 0 }); });
            reply.Done(0xFD, 0, 0, 0);
            return reply.ToArray();
        }
    }

    /// <summary>
    /// Writes TDS tokens in the protocol's little-endian order.
    /// </summary>
    sealed class TokenWriter : BinaryWriter
    {
        public TokenWriter() : base(new MemoryStream()) { }

        public byte[] ToArray()
        {
            Flush();
            return ((MemoryStream)BaseStream).ToArray();
        }

        /// <summary>A string with its length in characters as one byte.</summary>
        public void BVarChar(string text)
        {
            Write((byte)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>A string with its length in characters as two bytes.</summary>
        public void USVarChar(string text)
        {
            Write((ushort)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>A token whose body is preceded by its length as two bytes.</summary>
        public void Token(byte token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter();
            body(inner);
            byte[] bytes = inner.ToArray();
            Write(token);
            Write((ushort)bytes.Length);
            Write(bytes);
        }

        /// <summary>DONE, DONEPROC or DONEINPROC: status, current command and row count.</summary>
        public void Done(byte token, ushort status, ushort command, long rows)
        {
            Write(token);
            Write(status);
            Write(command);
            Write(rows);
        }
    }
}
