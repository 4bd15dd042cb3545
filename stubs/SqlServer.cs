// A stand-in for Microsoft SQL Server, for running the site here: it answers System.Data.SqlClient
// (TDS 7.4, no encryption) on 127.0.0.1 and runs each statement in an in-memory SQLite database.
// Usage: mono SqlServer.exe <port> <sql file>...
using System;
using System.Collections.Generic;
using System.IO;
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
    static byte[] Collation = { 9, 4, 0xD0, 0, 0x34 };

    static void Main(string[] args)
    {
        db.Open();
        for (int i = 1; i < args.Length; i++)
            new SqliteCommand(File.ReadAllText(args[i]), db).ExecuteNonQuery();
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)).Start();
        }
    }

    static void Serve(TcpClient client)
    {
        Stream s = client.GetStream();
        byte[] h = new byte[8];
        try
        {
            while (true)
            {
                MemoryStream req = new MemoryStream();
                do
                {
                    Read(s, h);
                    byte[] part = new byte[(h[2] << 8 | h[3]) - 8];
                    Read(s, part);
                    req.Write(part, 0, part.Length);
                } while ((h[1] & 1) == 0);
                byte[] r = req.ToArray();
                MemoryStream o = new MemoryStream();
                BinaryWriter w = new BinaryWriter(o);
                if (h[0] == 0x12)
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                else if (h[0] == 0x10)
                {
                    w.Write(new byte[] { 0xE3, 8, 0, 7, 5 }); w.Write(Collation); w.Write((byte)0);
                    byte[] name = U.GetBytes("SqlServer");
                    w.Write((byte)0xAD); w.Write((short)(10 + name.Length));
                    w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) }); w.Write(name); w.Write(0);
                    Done(w, 0, 0);
                }
                else if (h[0] == 0x01)
                    Run(w, U.GetString(r, BitConverter.ToInt32(r, 0), r.Length - BitConverter.ToInt32(r, 0)), new List<string[]>());
                else if (h[0] == 0x03)
                {
                    List<string[]> ps = new List<string[]>();
                    for (int p = BitConverter.ToInt32(r, 0) + 6; p < r.Length; )
                    {
                        string name = U.GetString(r, p + 1, r[p] * 2);
                        p += r[p] * 2 + 12;
                        int len = BitConverter.ToUInt16(r, p - 2);
                        ps.Add(new string[] { name, len == 0xFFFF ? null : U.GetString(r, p, len) });
                        if (len != 0xFFFF) p += len;
                    }
                    Run(w, ps[0][1], ps.GetRange(2, ps.Count - 2));
                }
                Send(s, o.ToArray());
            }
        }
        catch (Exception) { }
        client.Close();
    }

    static void Run(BinaryWriter w, string sql, List<string[]> ps)
    {
        sql = Regex.Replace(sql, @"(?<=\s)select\b", ";select", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"select\s+top\s+(\d+)\s+([^;]*)", "select $2 limit $1", RegexOptions.IgnoreCase);
        lock (db)
        {
            try
            {
                SqliteCommand cmd = new SqliteCommand(sql, db);
                foreach (string[] p in ps)
                    cmd.Parameters.AddWithValue(p[0], p[1]);
                using (SqliteDataReader rd = cmd.ExecuteReader())
                {
                    bool more;
                    do
                    {
                        w.Write((byte)0x81); w.Write((short)rd.FieldCount);
                        for (int i = 0; i < rd.FieldCount; i++)
                        {
                            w.Write(0); w.Write((short)1); w.Write((byte)0xE7); w.Write((short)8000); w.Write(Collation);
                            w.Write((byte)rd.GetName(i).Length); w.Write(U.GetBytes(rd.GetName(i)));
                        }
                        long rows = 0;
                        for (; rd.Read(); rows++)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < rd.FieldCount; i++)
                            {
                                byte[] v = rd.IsDBNull(i) ? null : U.GetBytes(rd.GetValue(i).ToString());
                                w.Write((ushort)(v == null ? 0xFFFF : v.Length));
                                if (v != null) w.Write(v);
                            }
                        }
                        more = rd.NextResult();
                        Done(w, more ? 0x11 : 0x10, rows);
                    } while (more);
                }
            }
            catch (SqliteException e)
            {
                byte[] msg = U.GetBytes(e.Message);
                w.Write((byte)0xAA); w.Write((short)(msg.Length + 14));
                w.Write(50000); w.Write((byte)1); w.Write((byte)16); w.Write((short)(msg.Length / 2)); w.Write(msg);
                w.Write((short)0); w.Write(1);
                Done(w, 2, 0);
            }
        }
    }

    static void Done(BinaryWriter w, int status, long rows)
    {
        w.Write((byte)0xFD); w.Write((short)status); w.Write((short)0xC1); w.Write(rows);
    }

    static void Read(Stream s, byte[] b)
    {
        for (int n = 0, k; n < b.Length; n += k)
            if ((k = s.Read(b, n, b.Length - n)) == 0) throw new EndOfStreamException();
    }

    static void Send(Stream s, byte[] d)
    {
        int p = 0;
        do
        {
            int n = Math.Min(4088, d.Length - p);
            byte[] pk = new byte[n + 8];
            pk[0] = 4; pk[1] = (byte)(p + n == d.Length ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[6] = 1;
            Array.Copy(d, p, pk, 8, n);
            s.Write(pk, 0, pk.Length);
            p += n;
        } while (p < d.Length);
    }
}
