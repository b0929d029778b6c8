// Stand-in for Microsoft SQL Server, for development and tests: runs the SQL of a batch or of an
// sp_executesql call in SQLite and answers with TDS result tokens.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Query
    {
        enum Kind { Int, Float, DateTime, Text }

        static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// Runs the request and returns its tokens; a failure answers with an ERROR token that
        /// carries the message, and a DONE with the error bit.
        /// </summary>
        public static byte[] Answer(SqliteConnection db, byte[] message, bool rpc)
        {
            try
            {
                using var command = db.CreateCommand();
                if (rpc)
                {
                    ReadRpc(message, command);
                }
                else
                {
                    int headers = BitConverter.ToInt32(message, 0); // ALL_HEADERS, skipped
                    command.CommandText = Encoding.Unicode.GetString(message, headers, message.Length - headers);
                }
                return Run(command, rpc);
            }
            catch (Exception ex)
            {
                var reply = new TokenWriter();
                reply.Token(0xAA, t =>
                {
                    t.Write(50000);      // number
                    t.Write((byte)1);    // state
                    t.Write((byte)16);   // class: an error the client throws
                    t.USVarChar(ex.Message);
                    t.BVarChar("SQL Server stand-in");
                    t.BVarChar("");
                    t.Write(1);          // line
                });
                reply.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                return reply.ToArray();
            }
        }

        /// <summary>
        /// An sp_executesql call: the statement, the parameters' declarations, then the
        /// parameters themselves, which are bound to the statement by name.
        /// </summary>
        static void ReadRpc(byte[] message, SqliteCommand command)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.BaseStream.Position = reader.ReadInt32(); // ALL_HEADERS, skipped
            ushort nameLength = reader.ReadUInt16();
            reader.ReadBytes(nameLength == 0xFFFF ? 2 : 2 * nameLength); // the procedure's id or name
            reader.ReadUInt16(); // option flags
            for (int i = 0; reader.BaseStream.Position < message.Length; i++)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(2 * reader.ReadByte()));
                reader.ReadByte(); // status flags
                object value = ReadNVarChar(reader);
                if (i == 0)
                {
                    command.CommandText = (string)value;
                }
                else if (i > 1)
                {
                    command.Parameters.AddWithValue(name, value);
                }
            }
        }

        static object ReadNVarChar(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            if (type != 0xE7)
            {
                throw new NotSupportedException("The stand-in takes NVARCHAR parameters only, not type 0x" + type.ToString("X2") + ".");
            }
            ushort maxLength = reader.ReadUInt16();
            reader.ReadBytes(TdsServer.Collation.Length);
            if (maxLength == 0xFFFF)
            {
                // NVARCHAR(MAX): the total length, then chunks that end with an empty one.
                if (reader.ReadUInt64() == ulong.MaxValue)
                {
                    return DBNull.Value;
                }
                var text = new MemoryStream();
                for (int chunk = reader.ReadInt32(); chunk != 0; chunk = reader.ReadInt32())
                {
                    text.Write(reader.ReadBytes(chunk));
                }
                return Encoding.Unicode.GetString(text.ToArray());
            }
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(length));
        }

        /// <summary>
        /// COLMETADATA typed from each column's declared type, one ROW a row and DONE with the
        /// row count; an sp_executesql call ends with DONEINPROC, RETURNSTATUS and DONEPROC.
        /// </summary>
        static byte[] Run(SqliteCommand command, bool rpc)
        {
            // SQLite has no TOP: SELECT TOP n ... becomes SELECT ... LIMIT n.
            command.CommandText = Top.Replace(command.CommandText, "SELECT $2 LIMIT $1");
            var reply = new TokenWriter();
            long rows = 0;
            using (var reader = command.ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    Kind[] kinds = WriteColumns(reader, reply);
                    while (reader.Read())
                    {
                        WriteRow(reader, kinds, reply);
                        rows++;
                    }
                }
                else
                {
                    rows = Math.Max(reader.RecordsAffected, 0);
                }
            }
            if (rpc)
            {
                reply.Done(0xFF, 0x11, 0xC1, rows);
                reply.Write((byte)0x79);
                reply.Write(0);
                reply.Done(0xFE, 0, 0xE0, 0);
            }
            else
            {
                reply.Done(0xFD, 0x10, 0xC1, rows);
            }
            return reply.ToArray();
        }

        static Kind[] WriteColumns(SqliteDataReader reader, TokenWriter reply)
        {
            var kinds = new Kind[reader.FieldCount];
            reply.Write((byte)0x81);
            reply.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                reply.Write(0);          // user type
                reply.Write((ushort)1);  // flags: nullable
                if (declared.StartsWith("INT"))
                {
                    kinds[i] = Kind.Int;
                    reply.Write(new byte[] { 0x26, 4 });
                }
                else if (declared.StartsWith("FLOAT") || declared.StartsWith("REAL"))
                {
                    kinds[i] = Kind.Float;
                    reply.Write(new byte[] { 0x6D, 8 });
                }
                else if (declared.StartsWith("DATETIME"))
                {
                    kinds[i] = Kind.DateTime;
                    reply.Write(new byte[] { 0x6F, 8 });
                }
                else
                {
                    kinds[i] = Kind.Text;
                    reply.Write((byte)0xE7);
                    reply.Write((ushort)8000);
                    reply.Write(TdsServer.Collation);
                }
                reply.BVarChar(reader.GetName(i));
            }
            return kinds;
        }

        static void WriteRow(SqliteDataReader reader, Kind[] kinds, TokenWriter reply)
        {
            reply.Write((byte)0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                if (reader.IsDBNull(i))
                {
                    if (kinds[i] == Kind.Text)
                    {
                        reply.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        reply.Write((byte)0);
                    }
                    continue;
                }
                switch (kinds[i])
                {
                    case Kind.Int:
                        reply.Write((byte)4);
                        reply.Write(reader.GetInt32(i));
                        break;
                    case Kind.Float:
                        reply.Write((byte)8);
                        reply.Write(reader.GetDouble(i));
                        break;
                    case Kind.DateTime:
                        // Days since 1900-01-01, then three-hundredths of a second since midnight.
                        DateTime time = reader.GetDateTime(i);
                        reply.Write((byte)8);
                        reply.Write((time.Date - BaseDate).Days);
                        reply.Write((int)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
                        break;
                    default:
                        byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
                        reply.Write((ushort)text.Length);
                        reply.Write(text);
                        break;
                }
            }
        }
    }
}
