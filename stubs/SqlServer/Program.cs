// Stand-in for Microsoft SQL Server: a TDS listener on loopback that stores data in SQLite.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Command line: --port N (0 picks a free one), --data DIR (one SQLite file per database), --schema FILE (T-SQL run at start).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 1433;
            string data = "data", schema = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--schema": schema = args[i + 1]; break;
                }
            }
            Directory.CreateDirectory(data);
            if (schema != null)
            {
                RunSchema(data, schema);
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            for (int id = 51; ; id++)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                int spid = id;
                new Thread(() => new TdsSession(client, data, spid).Run()) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Runs the schema file batch by batch (GO lines), statement by statement; objects that already exist are passed over.
        /// </summary>
        static void RunSchema(string data, string file)
        {
            using var engine = new Engine(data, "master");
            foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                foreach (var st in Translator.Split(batch))
                {
                    try
                    {
                        engine.Run(st, null);
                    }
                    catch (SqlError e) when (e.Number is 1801 or 2714)
                    {
                        // Already there from an earlier start on the same data folder.
                    }
                    catch (SqlError e)
                    {
                        Console.Error.WriteLine("schema: " + e.Message);
                    }
                }
            }
        }
    }
}
