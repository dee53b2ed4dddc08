// Stand-in for SQL Server, for running and testing QLLinhKien where no SQL Server can be had: it is
// not SQL Server. It listens on 127.0.0.1:1433, speaks only the part of the TDS protocol that
// System.Data.SqlClient uses for the project's calls (login without TLS, SQL batches, stored
// procedure calls) and does the work in an in-memory SQLite database loaded from a T-SQL script.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public class Server
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, string> procs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Binds only the loopback address, so unlike SQL Server it cannot be reached from other
        /// machines.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);

        public static void Main(string[] args)
        {
            new Server(args[0]).Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Loads the script: `create proc` batches are kept by name, the others run.</summary>
        public Server(string scriptPath)
        {
            db.Open();
            db.CreateFunction("convert", (string type, string value, long style) => Convert(type, value, style));
            Command("PRAGMA foreign_keys = ON", new Dictionary<string, object>()).ExecuteNonQuery();
            foreach (string batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*go\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match proc = Regex.Match(batch, @"^\s*(?:--[^\n]*\n\s*)*create\s+proc(?:edure)?\s+(\w+).*?\bas\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (proc.Success)
                    procs[proc.Groups[1].Value] = proc.Groups[2].Value;
                else if (batch.Trim().Length > 0)
                    Command(batch, new Dictionary<string, object>()).ExecuteNonQuery();
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        /// <summary>T-SQL's convert(type, value, 103) between dd/MM/yyyy text and the stored date text.</summary>
        static string Convert(string type, string value, long style)
        {
            // Any style but 103 returns the value unchanged, and the type only picks the
            // direction, unlike SQL Server's convert, which formats by each style it supports.
            if (value == null || style != 103)
                return value;
            if (type.EndsWith("char", StringComparison.OrdinalIgnoreCase))
                return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            return DateTime.ParseExact(value, "d/M/yyyy", CultureInfo.InvariantCulture).ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\"");
            sql = Regex.Replace(sql, @"\bN'", "'");
            return Regex.Replace(sql, @"\bconvert\s*\(\s*(\w+)\s*,", "convert('$1',", RegexOptions.IgnoreCase);
        }

        SqliteCommand Command(string sql, Dictionary<string, object> parameters)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = Translate(sql);
            foreach (KeyValuePair<string, object> p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                while (true)
                {
                    byte type;
                    byte[] message = ReadMessage(stream, out type);
                    if (message == null)
                        return;
                    byte[] answer;
                    if (type == 0x12)
                        answer = new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 };
                    else if (type == 0x10)
                        answer = LoginAck();
                    else if (type == 0x01 || type == 0x03)
                        lock (db)
                            answer = Request(type, message);
                    else
                        continue;
                    WriteMessage(stream, answer);
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.Read(header, 0, 1) == 0)
                    return null;
                stream.ReadExactly(header, 1, 7);
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static void WriteMessage(Stream stream, byte[] payload)
        {
            const int chunk = 4096 - 8;
            byte id = 1;
            for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk, id++)
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, length);
            }
        }

        static byte[] LoginAck()
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            string name = "SqlServerStub";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + 2 * name.Length));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 0x04 });
            WriteBString(w, name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            WriteDone(w, 0xFD, 0, 0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>Runs a SQL batch (0x01) or a stored procedure call (0x03) and answers with its rows or its error.</summary>
        byte[] Request(byte type, byte[] message)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            BinaryWriter w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            byte done = type == 0x01 ? (byte)0xFD : (byte)0xFE;
            try
            {
                if (type == 0x01)
                    using (SqliteCommand cmd = Command(Encoding.Unicode.GetString(r.ReadBytes(message.Length - (int)r.BaseStream.Position)), new Dictionary<string, object>()))
                        WriteRows(w, cmd);
                else
                {
                    string name = new string(r.ReadChars(r.ReadUInt16()));
                    r.ReadUInt16();
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    while (r.BaseStream.Position < message.Length)
                    {
                        string param = new string(r.ReadChars(r.ReadByte()));
                        // Parameter status flags are skipped, so output parameters never get
                        // values back, unlike SQL Server.
                        r.ReadByte();
                        parameters[param] = ReadValue(r);
                    }
                    string body;
                    if (!procs.TryGetValue(name, out body))
                        throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                    using (SqliteCommand cmd = Command(body, parameters))
                    {
                        // The body runs as a non-query, so rows a procedure selects are never
                        // sent, unlike SQL Server, which returns them.
                        int count = cmd.ExecuteNonQuery();
                        w.Write((byte)0x79);
                        w.Write(0);
                        WriteDone(w, done, 0x10, count);
                    }
                }
            }
            catch (Exception e)
            {
                w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                int code = (e as SqliteException)?.SqliteExtendedErrorCode ?? 0;
                // Every failure other than the two mapped constraint cases reports number 50000,
                // where SQL Server gives each error its own number.
                int number = code == 787 ? 547 : code == 1555 || code == 2067 ? 2627 : 50000;
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 1 + 4));
                w.Write(number);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(0);
                WriteDone(w, done, 0x02, 0);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>An RPC parameter's value: NVARCHAR, DATETIMN (as the stored date text) or FLTN.</summary>
        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0xE7)
            {
                r.ReadBytes(2 + 5);
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            r.ReadByte();
            byte size = r.ReadByte();
            if (size == 0)
                return null;
            if (type == 0x6F)
                return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0)
                    .ToString(DateFormat, CultureInfo.InvariantCulture);
            if (type == 0x6D)
                return size == 4 ? r.ReadSingle() : r.ReadDouble();
            // Parameter types such as int or bit are refused here, though SQL Server accepts them.
            throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
        }

        /// <summary>COLMETADATA, ROWs and DONE; a column is text, real or integer by the values it holds.</summary>
        static void WriteRows(BinaryWriter w, SqliteCommand cmd)
        {
            // Column types come from the values read and not from declared types, so a date column
            // arrives as text and an integer column as a 64-bit integer, where SQL Server reports
            // the declared type.
            List<object[]> rows = new List<object[]>();
            Type[] kinds;
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                kinds = new Type[reader.FieldCount];
                if (reader.FieldCount > 0)
                {
                    w.Write((byte)0x81);
                    w.Write((ushort)reader.FieldCount);
                }
                for (int i = 0; i < kinds.Length; i++)
                {
                    kinds[i] = typeof(string);
                    foreach (object[] row in rows)
                        if (row[i] is string || row[i] is double || row[i] is long)
                        {
                            kinds[i] = row[i].GetType();
                            if (kinds[i] == typeof(string))
                                break;
                        }
                    w.Write(0);
                    w.Write((ushort)0x0009);
                    if (kinds[i] == typeof(double))
                        w.Write(new byte[] { 0x6D, 8 });
                    else if (kinds[i] == typeof(long))
                        w.Write(new byte[] { 0x26, 8 });
                    else
                    {
                        w.Write((byte)0xE7);
                        w.Write((ushort)8000);
                        w.Write(Collation);
                    }
                    string name = reader.GetName(i);
                    WriteBString(w, name.Length > 128 ? name.Substring(0, 128) : name);
                }
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (row[i] is DBNull && kinds[i] == typeof(string))
                        w.Write((ushort)0xFFFF);
                    else if (row[i] is DBNull)
                        w.Write((byte)0);
                    else if (kinds[i] == typeof(string))
                    {
                        byte[] text = Encoding.Unicode.GetBytes(System.Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    else
                    {
                        w.Write((byte)8);
                        if (kinds[i] == typeof(double))
                            w.Write(System.Convert.ToDouble(row[i], CultureInfo.InvariantCulture));
                        else
                            w.Write(System.Convert.ToInt64(row[i], CultureInfo.InvariantCulture));
                    }
                }
            }
            WriteDone(w, 0xFD, 0x10, rows.Count);
        }

        static void WriteBString(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void WriteDone(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
