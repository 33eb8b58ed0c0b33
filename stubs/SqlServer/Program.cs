// Stands in for SQL Server, for the site's Mono SqlClient: speaks TDS 7.4 on 127.0.0.1 and runs
// every statement on one in-memory SQLite database loaded from the .sql files on the command line.
// Text compares as SQL Server's default collation does, ignoring case; datetime columns go out as datetime.
// Usage: dotnet SqlServer.dll <port> <file.sql> [<file.sql> ...]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
    static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

    static void Main(string[] args)
    {
        db.Open();
        foreach (string file in args.Skip(1))
        {
            foreach (string statement in Split(File.ReadAllText(file)))
            {
                using (SqliteCommand command = Prepare(statement, null))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            var session = new Session(listener.AcceptTcpClient());
            new Thread(session.Serve) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Blanks comments out of sql. The mask returned is sql with the inside of quotes and
    /// brackets (and, when parens is set, of parentheses) blanked as well, so that keywords and
    /// punctuation found in it sit at the top level.
    /// </summary>
    static string Mask(ref string sql, bool parens)
    {
        char[] clean = sql.ToCharArray(), mask = sql.ToCharArray();
        char close = '\0';
        int depth = 0;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (close != '\0')
            {
                if (c == close)
                {
                    close = '\0';
                }
                else
                {
                    mask[i] = '_';
                }
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                for (; i < sql.Length && sql[i] != '\n'; i++)
                {
                    clean[i] = mask[i] = ' ';
                }
                continue;
            }
            else if (c == '\'' || c == '"' || c == '[')
            {
                close = c == '[' ? ']' : c;
            }
            else if (parens && c == ')')
            {
                depth--;
            }
            if (depth > 0)
            {
                mask[i] = '_';
            }
            if (parens && c == '(' && close == '\0')
            {
                depth++;
            }
        }
        sql = new string(clean);
        return new string(mask);
    }

    /// <summary>Splits a script at the semicolons outside quotes, dropping empty statements.</summary>
    static List<string> Split(string sql)
    {
        string mask = Mask(ref sql, false);
        var statements = new List<string>();
        for (int start = 0, i = 0; i <= sql.Length; i++)
        {
            if (i == sql.Length || mask[i] == ';')
            {
                if (mask.Substring(start, i - start).Trim().Length > 0)
                {
                    statements.Add(sql.Substring(start, i - start));
                }
                start = i + 1;
            }
        }
        return statements;
    }

    /// <summary>Makes a SQLite command of one T-SQL statement, rewriting what SQLite lacks.</summary>
    static SqliteCommand Prepare(string sql, List<(string Name, object Value)> parameters)
    {
        // Only CREATE SCHEMA is mapped to an attached database; a name written dbo.Table is left
        // as it is, so SQLite looks for a database called dbo and fails, where SQL Server reads it
        // as the default schema.
        Match schema = Regex.Match(sql, @"^\s*CREATE\s+SCHEMA\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
        if (schema.Success)
        {
            sql = "ATTACH DATABASE ':memory:' AS [" + schema.Groups[1].Value + "]";
        }
        else if (Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
        {
            // Character columns take NOCASE, so that =, <>, IN and ORDER BY ignore case as on SQL Server.
            sql = ReplaceOutsideQuotes(sql, @"[(,]\s*(\[[^\]]*\]|\w+)\s+n?(var)?(char|text)\b(\s*\(\s*\w+\s*\))?", text => text + " COLLATE NOCASE");
        }
        sql = RewriteAliases(sql);
        // SQLite reads ISNULL as its postfix operator, so a call to it cannot parse even as a
        // registered function; ifnull is the same function under SQLite's name.
        sql = ReplaceOutsideQuotes(sql, @"\bisnull\s*\(", text => "ifnull(");
        sql = ReplaceOutsideQuotes(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", text => Tables());
        var command = new SqliteCommand(sql, db);
        foreach ((string name, object value) in parameters ?? new List<(string, object)>())
        {
            // DateTime parameters are written to whole seconds, so milliseconds are lost, where a
            // SQL Server datetime keeps them to about 1/300 second.
            command.Parameters.AddWithValue(name, value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : value ?? DBNull.Value);
        }
        return command;
    }

    /// <summary>Turns the top-level select items written "Alias = expression" into "expression AS Alias".</summary>
    static string RewriteAliases(string sql)
    {
        string mask = Mask(ref sql, true);
        Match select = Regex.Match(mask, @"\bSELECT\b", RegexOptions.IgnoreCase);
        if (!select.Success)
        {
            return sql;
        }
        int start = select.Index + select.Length;
        Match from = new Regex(@"\bFROM\b", RegexOptions.IgnoreCase).Match(mask, start);
        int end = from.Success ? from.Index : sql.Length;
        var items = new List<string>();
        for (int i = start; i <= end; i++)
        {
            if (i == end || mask[i] == ',')
            {
                Match item = Regex.Match(sql.Substring(start, i - start), @"^(\s*)(\[[^\]]*\]|[A-Za-z_]\w*)\s*=(?!=)(.*?)(\s*)$", RegexOptions.Singleline);
                items.Add(item.Success ? item.Groups[1].Value + item.Groups[3].Value.Trim() + " AS " + item.Groups[2].Value + item.Groups[4].Value : sql.Substring(start, i - start));
                start = i + 1;
            }
        }
        return sql.Substring(0, select.Index + select.Length) + string.Join(",", items) + sql.Substring(end);
    }

    /// <summary>Replaces each match of pattern outside quotes by what replacement makes of the matched text.</summary>
    static string ReplaceOutsideQuotes(string sql, string pattern, Func<string, string> replacement)
    {
        string mask = Mask(ref sql, false);
        foreach (Match match in Regex.Matches(mask, pattern, RegexOptions.IgnoreCase).Reverse())
        {
            sql = sql.Remove(match.Index, match.Length).Insert(match.Index, replacement(sql.Substring(match.Index, match.Length)));
        }
        return sql;
    }

    /// <summary>INFORMATION_SCHEMA.TABLES as a subquery: main is schema dbo, each attached database its own schema.</summary>
    static string Tables()
    {
        var parts = new List<string>();
        using (SqliteDataReader list = new SqliteCommand("PRAGMA database_list", db).ExecuteReader())
        {
            while (list.Read())
            {
                string name = list.GetString(1);
                if (name != "temp")
                {
                    // Only these three columns exist, so a query naming TABLE_CATALOG, which SQL
                    // Server's view has, fails.
                    parts.Add($"SELECT '{(name == "main" ? "dbo" : name)}' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM [{name}].sqlite_master WHERE type = 'table'");
                }
            }
        }
        return "(" + string.Join(" UNION ALL ", parts) + ")";
    }

    /// <summary>One client connection: reads TDS messages and answers each with one token stream.</summary>
    sealed class Session
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;
        int packetSize = 4096;

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
            w = new BinaryWriter(buffer);
        }

        public void Serve()
        {
            try
            {
                while (true)
                {
                    var message = new MemoryStream();
                    var header = new byte[8];
                    do
                    {
                        stream.ReadExactly(header);
                        var body = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(body);
                        message.Write(body);
                    }
                    while ((header[1] & 1) == 0);
                    Handle(header[0], message.ToArray());
                    Send();
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException))
                {
                    Console.Error.WriteLine(e);
                }
            }
            finally
            {
                client.Close();
            }
        }

        void Handle(byte type, byte[] data)
        {
            switch (type)
            {
                case 18:
                    PreLogin();
                    break;
                case 16:
                    Login(data);
                    break;
                case 1:
                    int headers = BitConverter.ToInt32(data, 0);
                    Run(Encoding.Unicode.GetString(data, headers, data.Length - headers), null, false);
                    break;
                case 3:
                    Rpc(data);
                    break;
                case 6:
                    Done(0xFD, 0x20, 0, 0);
                    break;
                default:
                    Done(0xFD, 0, 0, 0);
                    break;
            }
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported, so no TLS), INSTOPT (instance matches), MARS (off).
            byte[] ids = { 0, 1, 2, 4 };
            byte[][] values = { new byte[] { 11, 0, 12, 56, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            int offset = ids.Length * 5 + 1;
            for (int i = 0; i < ids.Length; i++)
            {
                w.Write(ids[i]);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)values[i].Length });
                offset += values[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] value in values)
            {
                w.Write(value);
            }
        }

        void Login(byte[] data)
        {
            // Login name and password in the LOGIN7 record are never read, so any credentials
            // succeed, where SQL Server refuses an unknown login or a wrong password with error
            // 18456.
            int size = BitConverter.ToInt32(data, 8);
            string database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
            // The requested database is echoed back as current without any check, whereas SQL
            // Server fails the login when that database does not exist; every statement still runs
            // on the one SQLite database.
            EnvChange(1, database.Length > 0 ? database : "master", "master");
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + Collation.Length));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            const string name = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length * 2));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar(name);
            w.Write(new byte[] { 11, 0, 12, 56 });
            if ((data[27] & 0x10) != 0)
            {
                // fExtension: the client asked for features; acknowledge none.
                w.Write((byte)0xAE);
                w.Write((byte)0xFF);
            }
            if (size > 0)
            {
                EnvChange(4, size.ToString(), packetSize.ToString());
            }
            Done(0xFD, 0, 0, 0);
            packetSize = size > 0 ? size : packetSize;
        }

        void Rpc(byte[] data)
        {
            int p = BitConverter.ToInt32(data, 0);
            int nameLength = BitConverter.ToUInt16(data, p);
            p += 2;
            string proc = nameLength == 0xFFFF ? (BitConverter.ToUInt16(data, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(data, p)) : Encoding.Unicode.GetString(data, p, nameLength * 2);
            p += (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
            var parameters = new List<(string Name, object Value)>();
            while (p < data.Length)
            {
                string name = Encoding.Unicode.GetString(data, p + 1, data[p] * 2);
                p += data[p] * 2 + 2;
                parameters.Add((name, ReadValue(data, ref p)));
            }
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // Parameter one, the declaration list, is skipped, so values bind by name with the
                // types they arrived in; SQL Server would convert each value to its declared type
                // and reject one that is not declared.
                Run((string)parameters[0].Value, parameters.Skip(2).ToList(), true);
            }
            else
            {
                // Any procedure other than sp_executesql, such as sp_prepare or a direct stored
                // procedure call, fails here, while SQL Server would run it.
                Error("Could not find stored procedure '" + proc + "'.");
                Done(0xFE, 2, 0, 0);
            }
        }

        /// <summary>Reads one RPC parameter's TYPE_INFO and value; null stands for NULL.</summary>
        static object ReadValue(byte[] d, ref int p)
        {
            byte type = d[p++];
            if (type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF)
            {
                int max = BitConverter.ToUInt16(d, p);
                p += 7;
                var bytes = new MemoryStream();
                if (max == 0xFFFF)
                {
                    // PLP: total length (all ones for NULL), then chunks up to a zero length.
                    long total = BitConverter.ToInt64(d, p);
                    p += 8;
                    if (total == -1)
                    {
                        return null;
                    }
                    for (int n; (n = BitConverter.ToInt32(d, p)) != 0; p += n)
                    {
                        p += 4;
                        bytes.Write(d, p, n);
                    }
                    p += 4;
                }
                else
                {
                    int n = BitConverter.ToUInt16(d, p);
                    p += 2;
                    if (n == 0xFFFF)
                    {
                        return null;
                    }
                    bytes.Write(d, p, n);
                    p += n;
                }
                // varchar values are decoded as Latin-1 whatever collation the client sent, so
                // bytes 0x80 to 0x9F, which code page 1252 uses for characters such as the euro
                // sign, come out as control characters.
                return type > 0xE0 ? Encoding.Unicode.GetString(bytes.ToArray()) : Encoding.Latin1.GetString(bytes.ToArray());
            }
            int scale = 0;
            if (type == 0x2A)
            {
                scale = d[p++];
            }
            else if (type == 0x6A || type == 0x6C)
            {
                scale = d[p + 2];
                p += 3;
            }
            else
            {
                p++;
            }
            int length = d[p++];
            byte[] v = d[p..(p + length)];
            p += length;
            if (length == 0)
            {
                return null;
            }
            switch (type)
            {
                case 0x26:   // INTN
                    return length == 1 ? v[0] : length == 2 ? BitConverter.ToInt16(v) : length == 4 ? BitConverter.ToInt32(v) : BitConverter.ToInt64(v);
                case 0x68:   // BITN
                    return v[0] != 0 ? 1L : 0L;
                case 0x6D:   // FLTN
                    return length == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
                case 0x6E:   // MONEYN
                    return (length == 4 ? BitConverter.ToInt32(v) : (long)BitConverter.ToInt32(v) << 32 | BitConverter.ToUInt32(v, 4)) / 10000.0;
                case 0x6F:   // DATETIMN: days since 1900, then 1/300 seconds
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddTicks(BitConverter.ToUInt32(v, 4) * 100000L / 3);
                case 0x2A:   // DATETIME2N: time in 10^-scale seconds, then days since 0001-01-01
                    long time = 0;
                    for (int i = length - 4; i >= 0; i--)
                    {
                        time = time << 8 | v[i];
                    }
                    return DateTime.MinValue.AddDays(v[length - 3] | v[length - 2] << 8 | v[length - 1] << 16).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                case 0x6A:   // DECIMALN, NUMERICN: sign byte, then the magnitude
                case 0x6C:
                    return (v[0] == 1 ? 1 : -1) * (double)new BigInteger(v.AsSpan(1), true) / Math.Pow(10, scale);
            }
            // Any other type, such as uniqueidentifier, ends the connection: ReadValue runs in Rpc
            // outside Run's catch, so Serve logs the exception and closes the client, where SQL
            // Server would accept the value.
            throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
        }

        void Run(string sql, List<(string Name, object Value)> parameters, bool rpc)
        {
            byte token = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                List<string> statements = Split(sql);
                for (int i = 0; i < statements.Count; i++)
                {
                    ushort status = (ushort)(rpc || i < statements.Count - 1 ? 0x11 : 0x10);   // DONE_MORE, DONE_COUNT
                    // Every session runs on the one shared SQLite connection, so a transaction one
                    // client begins takes in the statements of all clients, with none of the
                    // isolation SQL Server gives.
                    lock (db)
                    {
                        using (SqliteCommand command = Prepare(statements[i], parameters))
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.FieldCount > 0)
                            {
                                Done(token, status, 0xC1, Result(reader));
                            }
                            else
                            {
                                Done(token, status, 0xC5, Math.Max(reader.RecordsAffected, 0));
                            }
                        }
                    }
                }
                if (rpc)
                {
                    w.Write((byte)0x79);
                    w.Write(0);
                    Done(0xFE, 0, 0, 0);
                }
                else if (statements.Count == 0)
                {
                    Done(0xFD, 0, 0, 0);
                }
            }
            catch (Exception e)
            {
                Error(e.Message);
                Done(rpc ? (byte)0xFE : (byte)0xFD, 2, 0, 0);
            }
        }

        /// <summary>
        /// Sends one result set. A column declared datetime goes out as datetime, its text read as
        /// SQL Server reads it (month first). Others are typed from their values: int or bigint when
        /// all are integers, float when reals are among numbers, nvarchar otherwise (and when all are null).
        /// </summary>
        long Result(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            var kinds = new char[count];   // 'd' datetime, 'i' int, 'b' bigint, 'f' float, 's' nvarchar
            w.Write((byte)0x81);
            w.Write((ushort)count);
            for (int c = 0; c < count; c++)
            {
                var values = rows.Select(r => r[c]).Where(v => !(v is DBNull)).ToList();
                // Because types follow the values, a bit, decimal or money column comes back as
                // int or float, so GetBoolean or GetDecimal on it throws InvalidCastException,
                // unlike on SQL Server, which sends the declared type.
                kinds[c] = reader.GetDataTypeName(c).Equals("datetime", StringComparison.OrdinalIgnoreCase) ? 'd'
                    : values.Count == 0 || values.Any(v => !(v is long || v is double)) ? 's'
                    : values.Any(v => v is double) ? 'f'
                    : values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 'i' : 'b';
                w.Write(0);
                w.Write((ushort)1);   // nullable
                if (kinds[c] == 's')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                else
                {
                    w.Write(kinds[c] == 'd' ? (byte)0x6F : kinds[c] == 'f' ? (byte)0x6D : (byte)0x26);
                    w.Write(kinds[c] == 'i' ? (byte)4 : (byte)8);
                }
                BVarChar(reader.GetName(c));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < count; c++)
                {
                    if (row[c] is DBNull)
                    {
                        w.Write(kinds[c] == 's' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    }
                    else if (kinds[c] == 's')
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[c], CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    else if (kinds[c] == 'd')
                    {
                        // Days since 1900-01-01, then the time of day in 1/300 seconds.
                        DateTime time = DateTime.Parse(Convert.ToString(row[c], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        w.Write((byte)8);
                        w.Write((int)(time.Date - new DateTime(1900, 1, 1)).TotalDays);
                        w.Write((uint)(time.TimeOfDay.Ticks * 3 / 100000));
                    }
                    else if (kinds[c] == 'f')
                    {
                        w.Write((byte)8);
                        w.Write(Convert.ToDouble(row[c]));
                    }
                    else if (kinds[c] == 'i')
                    {
                        w.Write((byte)4);
                        w.Write((int)(long)row[c]);
                    }
                    else
                    {
                        w.Write((byte)8);
                        w.Write((long)row[c]);
                    }
                }
            }
            return rows.Count;
        }

        void Error(string message)
        {
            const string server = "SqlServer";
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + message.Length * 2 + server.Length * 2));
            // Every error carries number 50000, state 1 and class 16 with SQLite's own message, so
            // SqlException.Number cannot tell an unknown table, 208 on SQL Server, from a
            // constraint violation.
            w.Write(50000);
            w.Write((byte)1);    // state
            w.Write((byte)16);   // class: an error the caller gets as SqlException
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");
            w.Write(1);          // line number
        }

        void Done(byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        void EnvChange(byte type, string value, string old)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + value.Length * 2 + old.Length * 2));
            w.Write(type);
            BVarChar(value);
            BVarChar(old);
        }

        void BVarChar(string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>Sends the buffered tokens as reply packets no larger than the agreed packet size.</summary>
        void Send()
        {
            byte[] data = buffer.ToArray();
            buffer.SetLength(0);
            byte id = 1;
            for (int i = 0; i == 0 || i < data.Length; i += packetSize - 8)
            {
                int n = Math.Min(packetSize - 8, data.Length - i);
                var packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(i + n >= data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Array.Copy(data, i, packet, 8, n);
                stream.Write(packet);
            }
        }
    }
}
