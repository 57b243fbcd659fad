// Stand-in for Microsoft SQL Server, which can't be had here. It listens on a loopback port and
// speaks enough of TDS (7.x, without encryption) for SqlConnection to log in, run a SQL batch and
// run a parameterised command (sp_executesql). Each statement runs on a SQLite database file
// (Mono.Data.Sqlite, Debian's libsqlite3), and the answer is what SQLite returns: the columns and
// rows (integers as bigint, real numbers as float, everything else as nvarchar), the rows
// affected, or the error.
//
//   mono SqlServer.exe PORT DATABASE-FILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1," + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, args[1])) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string databaseFile)
        {
            using (client)
            using (var database = new SqliteConnection("Data Source=" + databaseFile))
            {
                database.Open();
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        var message = Read(stream, out var type);
                        var reply = new Reply();
                        switch (type)
                        {
                            case 0x12: reply.PreLogin(); break;
                            // Any login is accepted because the login message is never checked for
                            // a user or password, whereas SQL Server rejects bad credentials.
                            case 0x10: reply.LoginAck(message); break;
                            case 0x01: Run(database, reply, Text(message, Headers(message)), null, false); break;
                            case 0x03: Rpc(database, reply, message); break;
                            // An attention gets only its acknowledgement: each message is answered
                            // before the next is read, so the statement it would cancel has
                            // already run to the end.
                            case 0x06: reply.Done(0xFD, 0x20, 0, 0); break;
                            // Other message types, such as transaction manager requests, end the
                            // connection without an answer, whereas SQL Server handles them.
                            default: throw new IOException("Unknown packet type " + type);
                        }
                        reply.Send(stream);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>Reads one message, joining its packets.</summary>
        private static byte[] Read(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                var header = ReadExactly(stream, 8);
                type = header[0];
                var length = (header[2] << 8) | header[3];
                message.Write(ReadExactly(stream, length - 8), 0, length - 8);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new IOException("Connection closed.");
                read += n;
            }
            return buffer;
        }

        /// <summary>The length of ALL_HEADERS at the start of a batch or RPC.</summary>
        private static int Headers(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private static string Text(byte[] message, int offset)
        {
            return Encoding.Unicode.GetString(message, offset, message.Length - offset);
        }

        private static void Rpc(SqliteConnection database, Reply reply, byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(Headers(message));
            var nameLength = reader.ReadUInt16();
            var procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();
            var parameters = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }
            // Only sp_executesql runs. Any other procedure gets error 2812, so stored procedures
            // that SQL Server would run are not found here.
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                reply.Error("Could not find stored procedure '" + procedure + "'.", 2812);
                reply.Done(0xFE, 0x02, 0, 0);
                return;
            }
            // The parameter definitions in the second parameter are skipped, so their declared
            // types are never applied, and values reach SQLite as they were read.
            Run(database, reply, (string)parameters[0].Value, parameters.Skip(2).ToList(), true);
        }

        /// <summary>Reads a TYPE_INFO and the value that follows it.</summary>
        private static object ReadValue(BinaryReader reader)
        {
            var type = reader.ReadByte();
            switch (type)
            {
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                case 0xEF: // NCHAR
                case 0xAF: // CHAR
                {
                    var maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    var encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252);
                    if (maxLength != 0xFFFF)
                    {
                        var length = reader.ReadUInt16();
                        return length == 0xFFFF ? null : encoding.GetString(reader.ReadBytes(length));
                    }
                    if (reader.ReadUInt64() == ulong.MaxValue)
                        return null;
                    var data = new MemoryStream();
                    for (uint chunk; (chunk = reader.ReadUInt32()) != 0;)
                        data.Write(reader.ReadBytes((int)chunk), 0, (int)chunk);
                    return encoding.GetString(data.ToArray());
                }
                case 0x26: // INTN
                {
                    reader.ReadByte();
                    switch (reader.ReadByte())
                    {
                        case 0: return null;
                        case 1: return (long)reader.ReadByte();
                        case 2: return (long)reader.ReadInt16();
                        case 4: return (long)reader.ReadInt32();
                        default: return reader.ReadInt64();
                    }
                }
                case 0x68: // BITN
                    reader.ReadByte();
                    return reader.ReadByte() == 0 ? null : (object)(long)reader.ReadByte();
                case 0x6D: // FLTN
                {
                    reader.ReadByte();
                    var length = reader.ReadByte();
                    return length == 0 ? null : length == 4 ? reader.ReadSingle() : (object)reader.ReadDouble();
                }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                {
                    reader.ReadBytes(2);
                    var scale = reader.ReadByte();
                    var length = reader.ReadByte();
                    if (length == 0)
                        return null;
                    var positive = reader.ReadByte() == 1;
                    var bytes = reader.ReadBytes(length - 1).Concat(new byte[16]).Take(12).ToArray();
                    return new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), !positive, scale);
                }
                case 0x6F: // DATETIMN
                {
                    reader.ReadByte();
                    if (reader.ReadByte() == 0)
                        return null;
                    var days = reader.ReadInt32();
                    var ticks = reader.ReadUInt32();
                    // Datetime parameters reach SQLite as text cut to the second, so milliseconds
                    // are lost, whereas SQL Server keeps them as datetime values.
                    return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(ticks * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss");
                }
                default:
                    // Any other parameter type, such as binary or uniqueidentifier, closes the
                    // connection instead of being accepted as SQL Server would.
                    throw new IOException("Unsupported parameter type " + type);
            }
        }

        /// <summary>Runs the SQL on SQLite and writes its result or error.</summary>
        private static void Run(SqliteConnection database, Reply reply, string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
        {
            var done = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                // A batch that starts with SET is answered as done without running, whereas SQL
                // Server would apply the option. All other SQL runs in SQLite's dialect, not
                // T-SQL.
                if (sql.TrimStart().StartsWith("SET ", StringComparison.OrdinalIgnoreCase))
                {
                    reply.Done(done, 0, 0, 0);
                }
                else
                {
                    using (var command = new SqliteCommand(sql, database))
                    {
                        foreach (var parameter in parameters ?? new List<KeyValuePair<string, object>>())
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.FieldCount > 0)
                            {
                                var rows = new List<object[]>();
                                while (reader.Read())
                                {
                                    var row = new object[reader.FieldCount];
                                    reader.GetValues(row);
                                    rows.Add(row);
                                }
                                reply.Rows(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList(), rows);
                                reply.Done(done, 0x10, 0xC1, rows.Count);
                            }
                            else
                            {
                                reply.Done(done, 0x10, 0xC3, Math.Max(0, reader.RecordsAffected));
                            }
                        }
                    }
                }
            }
            catch (SqliteException e)
            {
                // Every SQLite error is reported as number 50000 at severity 16, in place of SQL
                // Server's own error numbers.
                reply.Error(e.Message, 50000);
                reply.Done(done, 0x02, 0, 0);
            }
            if (rpc)
            {
                reply.ReturnStatus(0);
                reply.Done(0xFE, 0, 0, 0);
            }
        }
    }

    /// <summary>The tokens of one answer, sent as packets of the tabular result type.</summary>
    internal class Reply
    {
        private readonly MemoryStream _data = new MemoryStream();
        private readonly BinaryWriter _writer;

        public Reply()
        {
            _writer = new BinaryWriter(_data, Encoding.Unicode);
        }

        private void BVarChar(string text)
        {
            _writer.Write((byte)text.Length);
            _writer.Write(Encoding.Unicode.GetBytes(text));
        }

        public void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off).
            var options = new[] { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[4], new byte[] { 0x00 } };
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                _writer.Write((byte)i);
                _writer.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            _writer.Write((byte)0xFF);
            foreach (var option in options)
                _writer.Write(option);
        }

        public void LoginAck(byte[] login)
        {
            // The current database is always reported as master, whatever database the login asked
            // for.
            EnvChange(1, "master", "");
            _writer.Write((byte)0xE3);
            _writer.Write((ushort)8);
            _writer.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
            EnvChange(4, "4096", "4096");
            var program = "SQLite stand-in";
            _writer.Write((byte)0xAD);
            _writer.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            _writer.Write((byte)1);
            _writer.Write(new[] { login[7], login[6], login[5], login[4] });
            BVarChar(program);
            _writer.Write(new byte[] { 15, 0, 0, 1 });
            Done(0xFD, 0, 0, 0);
        }

        private void EnvChange(byte type, string value, string old)
        {
            _writer.Write((byte)0xE3);
            _writer.Write((ushort)(3 + (value.Length + old.Length) * 2));
            _writer.Write(type);
            BVarChar(value);
            BVarChar(old);
        }

        /// <summary>COLMETADATA and ROW tokens; a column's type is that of its first value.</summary>
        public void Rows(List<string> names, List<object[]> rows)
        {
            // Column types come from each column's first non-null value, not from declared types,
            // and a column with no such value is sent as nvarchar.
            var types = names.Select((n, i) => rows.Select(r => r[i]).FirstOrDefault(v => v != null && v != DBNull.Value)).Select(v => v is long || v is int ? 'i' : v is double || v is float || v is decimal ? 'f' : 's').ToList();
            _writer.Write((byte)0x81);
            _writer.Write((ushort)names.Count);
            for (var i = 0; i < names.Count; i++)
            {
                _writer.Write(0);
                _writer.Write((ushort)0x0009);
                if (types[i] == 'i')
                    _writer.Write(new byte[] { 0x26, 8 });
                else if (types[i] == 'f')
                    _writer.Write(new byte[] { 0x6D, 8 });
                else
                    _writer.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                BVarChar(names[i]);
            }
            foreach (var row in rows)
            {
                _writer.Write((byte)0xD1);
                for (var i = 0; i < names.Count; i++)
                {
                    var value = row[i] == DBNull.Value ? null : row[i];
                    if (value == null)
                        _writer.Write(types[i] == 's' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    else if (types[i] == 'i')
                    {
                        _writer.Write((byte)8);
                        _writer.Write(Convert.ToInt64(value));
                    }
                    else if (types[i] == 'f')
                    {
                        _writer.Write((byte)8);
                        _writer.Write(Convert.ToDouble(value));
                    }
                    else
                    {
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        _writer.Write((ushort)text.Length);
                        _writer.Write(text);
                    }
                }
            }
        }

        public void Error(string message, int number)
        {
            var server = "sqlite";
            _writer.Write((byte)0xAA);
            _writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            _writer.Write(number);
            _writer.Write((byte)1);
            _writer.Write((byte)16);
            _writer.Write((ushort)message.Length);
            _writer.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");
            _writer.Write(1);
        }

        public void ReturnStatus(int status)
        {
            _writer.Write((byte)0x79);
            _writer.Write(status);
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            _writer.Write(token);
            _writer.Write(status);
            _writer.Write(command);
            _writer.Write(rows);
        }

        public void Send(Stream stream)
        {
            var data = _data.ToArray();
            var packetId = 1;
            for (var offset = 0; offset == 0 || offset < data.Length; packetId++)
            {
                var length = Math.Min(4096 - 8, data.Length - offset);
                var last = offset + length >= data.Length;
                // The session id bytes in the packet header stay zero, whereas SQL Server sends
                // the connection's id there.
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = (byte)packetId;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
                if (last)
                    break;
            }
        }
    }
}
