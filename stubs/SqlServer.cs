// A stand-in for Microsoft SQL Server, for running the site here: it answers System.Data.SqlClient
// (TDS 7.4, no encryption) on 127.0.0.1 and runs each statement in an in-memory SQLite database.
// Usage: mono SqlServer.exe <port> <sql file>...
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

class SqlServer
{
    static SqliteConnection db = new SqliteConnection("Data Source=:memory:");
    static Encoding U = Encoding.Unicode;

    static void Main(string[] args)
    {
        db.Open();
        foreach (string file in args.Skip(1))
            new SqliteCommand(File.ReadAllText(file), db).ExecuteNonQuery();
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => Serve(client.GetStream())).Start();
        }
    }

    static void Serve(Stream s)
    {
        BinaryReader br = new BinaryReader(s);
        try
        {
            while (true)
            {
                byte[] h, r = { };
                do
                {
                    h = br.ReadBytes(8);
                    r = r.Concat(br.ReadBytes((h[2] << 8 | h[3]) - 8)).ToArray();
                } while ((h[1] & 1) == 0);
                MemoryStream o = new MemoryStream();
                BinaryWriter w = new BinaryWriter(o);
                if (h[0] == 0x12) //PRELOGIN: VERSION, ENCRYPTION not supported
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                else if (h[0] == 0x10) //LOGIN7: ENVCHANGE collation, LOGINACK TDS 7.4, DONE
                {
                    w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0, 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 0, 0, 0, 0 });
                    Done(w, 0, 0);
                }
                else
                    Run(w, r, h[0] == 3);
                byte[] d = o.ToArray();
                for (int p = 0; p < d.Length; p += 4088)
                {
                    int n = Math.Min(4088, d.Length - p);
                    s.Write(new byte[] { 4, (byte)(p + n == d.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 }, 0, 8);
                    s.Write(d, p, n);
                }
            }
        }
        catch (Exception) { }
        s.Close();
    }

    //SQL batch, or RPC sp_executesql: statement, declarations, then @name values
    static void Run(BinaryWriter w, byte[] r, bool rpc)
    {
        SqliteCommand cmd = new SqliteCommand(db);
        int p = BitConverter.ToInt32(r, 0), i = 0;
        if (!rpc)
            cmd.CommandText = U.GetString(r, p, r.Length - p);
        for (p += 6; rpc && p < r.Length; i++)
        {
            string name = U.GetString(r, p + 1, r[p] * 2);
            p += r[p] * 2 + 12;
            string value = U.GetString(r, p, BitConverter.ToUInt16(r, p - 2));
            p += BitConverter.ToUInt16(r, p - 2);
            // The second RPC parameter, the declarations, is skipped, and every later value is
            // bound as a string, whereas SQL Server uses the declared types.
            if (i == 0)
                cmd.CommandText = value;
            else if (i > 1)
                cmd.Parameters.AddWithValue(name, value);
        }
        // SQL Server runs T-SQL itself, including select top n, but here every statement goes to
        // SQLite, so only this top-to-limit rewrite is translated.
        cmd.CommandText = Regex.Replace(Regex.Replace(cmd.CommandText, @"(?i)(?<=\s)select\b", ";select"),
            @"(?i)select\s+top\s+(\d+)\s+([^;]*)", "select $2 limit $1");
        lock (db)
        {
            try
            {
                using (SqliteDataReader rd = cmd.ExecuteReader())
                    for (bool more = true; more; )
                    {
                        w.Write((byte)0x81); w.Write((short)rd.FieldCount);
                        for (i = 0; i < rd.FieldCount; i++)
                        {
                            // Every column is described with the same text type, whereas SQL
                            // Server reports each column's real type.
                            w.Write(0); w.Write((short)1); w.Write(new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
                            w.Write((byte)rd.GetName(i).Length); w.Write(U.GetBytes(rd.GetName(i)));
                        }
                        long rows = 0;
                        for (; rd.Read(); rows++)
                        {
                            w.Write((byte)0xD1);
                            for (i = 0; i < rd.FieldCount; i++)
                            {
                                // Each value is sent as its string form, not in the native
                                // encoding SQL Server uses for the column type.
                                byte[] v = rd.IsDBNull(i) ? null : U.GetBytes(rd.GetValue(i).ToString());
                                w.Write((ushort)(v == null ? 0xFFFF : v.Length));
                                if (v != null) w.Write(v);
                            }
                        }
                        more = rd.NextResult();
                        Done(w, more ? 0x11 : 0x10, rows);
                    }
            }
            catch (SqliteException e)
            {
                byte[] msg = U.GetBytes(e.Message);
                w.Write((byte)0xAA); w.Write((short)(msg.Length + 14)); w.Write(50000); w.Write((short)0x1001);
                w.Write((short)(msg.Length / 2)); w.Write(msg); w.Write((short)0); w.Write(1);
                Done(w, 2, 0);
            }
        }
    }

    static void Done(BinaryWriter w, int status, long rows)
    {
        w.Write((byte)0xFD); w.Write((short)status); w.Write((short)0xC1); w.Write(rows);
    }
}
