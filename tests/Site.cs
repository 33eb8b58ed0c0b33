/*
 * Starts a private running copy of the site for tests and gives them access to its database and
 * log. The constructor copies the source tree to a fresh temp folder and writes Logon.dbc and a
 * log4net config into it. It then runs start.sh with ports and paths passed as environment
 * variables, and returns only after the script prints a line starting with "Serving" and the HTTP
 * port accepts connections. Scalar, Column and Status query the database with the same connection
 * string the site is given. Dispose kills the processes and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WebCirculation.Tests
{
    /// <summary>
    /// One running copy of the site, started through the README's start script on free loopback
    /// ports, with its own copy of the site root (its own Logon.dbc and log.config) and the tests'
    /// data, or the data file named.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Computed once per test process by climbing from the test binaries' folder.
        /// </summary>
        public static readonly string Root = FindRoot();
        public readonly string SiteRoot;
        public readonly string BaseUrl;
        readonly int sqlPort;
        readonly Process process;

        public Site(bool sharedServer, bool withLogonDbc = true, string data = null)
        {
            // The "N" format gives 32 hex digits without dashes, so each instance gets its own
            // folder and concurrent sites never share a Logon.dbc or log file.
            SiteRoot = Path.Combine(Path.GetTempPath(), "webcirc-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(Root, "src"), SiteRoot);
            sqlPort = FreePort();
            File.WriteAllText(Path.Combine(SiteRoot, "App_Data", "Logon.dbc"),
                "ConnectionString=" + ConnectionString + "\nSharedServer=" + (sharedServer ? "Yes" : "No") + "\n");
            // Logs INFO and above to site.log as level, logger name and message, one per line,
            // which the Log property reads back.
            File.WriteAllText(Path.Combine(SiteRoot, "App_Data", "log.config"),
                "<log4net><appender name=\"file\" type=\"log4net.Appender.FileAppender\"><file value=\"" + LogFile + "\" />"
                + "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%level %logger %message%newline\" /></layout></appender>"
                + "<root><level value=\"INFO\" /><appender-ref ref=\"file\" /></root></log4net>");
            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            var start = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["PORT"] = port.ToString();
            start.Environment["FASTCGI_PORT"] = FreePort().ToString();
            start.Environment["SITE"] = SiteRoot;
            start.Environment["DATA"] = data ?? Path.Combine(Root, "tests", "data.sql");
            process = Process.Start(start);
            // The handler discards stderr, but reading it asynchronously keeps that pipe drained
            // while the loop below blocks on stdout.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            string line;
            // Lines before the one starting with "Serving" are skipped; a null line means the
            // script closed its output first.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Serving"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("start.sh ended before serving the site");
            }
            if (!withLogonDbc)
            {
                // Application_Start reads Logon.dbc at the first request, after the stand-in started.
                File.Delete(Path.Combine(SiteRoot, "App_Data", "Logon.dbc"));
            }
            // The script's "Serving" line does not mean the HTTP port is already accepting
            // connections, so this polls it.
            WaitForHttp(port);
        }

        public string ConnectionString
        {
            get { return "Data Source=127.0.0.1," + sqlPort + ";Initial Catalog=ILLData;User ID=web;Password=web"; }
        }

        public string LogFile
        {
            get { return Path.Combine(SiteRoot, "App_Data", "site.log"); }
        }

        public string Log
        {
            // Empty until the site has written its first log line.
            get { return File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty; }
        }

        /// <summary>The first value the statement reads, or null when it reads none.</summary>
        public string Scalar(string sql, params object[] values)
        {
            return Column(sql, values).FirstOrDefault();
        }

        public List<string> Column(string sql, params object[] values)
        {
            var result = new List<string>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var command = new SqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(Convert.ToString(reader[0], CultureInfo.InvariantCulture));
                    }
                }
            }
            return result;
        }

        public string Status(int transactionNumber)
        {
            return Scalar("SELECT TransactionStatus FROM Transactions WHERE TransactionNumber = @p0", transactionNumber);
        }

        public void Dispose()
        {
            // Passing true kills bash and every process it started, and the wait lets them exit
            // before their folder is deleted.
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(SiteRoot, true);
        }

        /// <summary>
        /// Retries every 200 ms. Once two minutes pass, the filter turns false and the
        /// SocketException propagates out of the constructor.
        /// </summary>
        static void WaitForHttp(int port)
        {
            var deadline = DateTime.UtcNow.AddMinutes(2);
            while (true)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }
            }
        }

        static int FreePort()
        {
            // Binding port 0 makes the OS pick an unused loopback port. The listener is stopped at
            // once so the site can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                // Folders named obj are skipped at every depth, not only at the top.
                if (Path.GetFileName(folder) != "obj")
                {
                    CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
                }
            }
        }

        static string FindRoot()
        {
            string folder = AppContext.BaseDirectory;
            // Climbs parent folders from the build output until one contains start.sh.
            while (!File.Exists(Path.Combine(folder, "start.sh")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }

    public class SingleSite : Site
    {
        /// <summary>
        /// Writes SharedServer=No into Logon.dbc, with the default data file and Logon.dbc kept.
        /// </summary>
        public SingleSite() : base(false)
        {
        }
    }

    public class SharedServer : Site
    {
        /// <summary>
        /// Same as SingleSite except that Logon.dbc says SharedServer=Yes.
        /// </summary>
        public SharedServer() : base(true)
        {
        }
    }
}
