// Stands in for the maker's shared library: the install's logon settings.
using System;
using System.Data.SqlClient;
using System.IO;

namespace RalbeTec.Configuration
{
    public enum Product
    {
        Circulation
    }

    public static class Settings
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Until Logon.dbc is read, connections go to the local default instance, so database
        /// access fails with a SqlException as it would with an unreachable server.
        /// </summary>
        private static string connectionString = "Data Source=(local)";

        public static bool IsSharedServer { get; private set; }

        public static string StaffUsername { get; set; }

        public static string ApplicationName { get; set; }

        public static Product Product { get; set; }

        /// <summary>
        /// Reads Logon.dbc, a text file of Key=Value lines where lines starting with # are
        /// comments. ConnectionString is required; SharedServer Yes or True marks a shared server.
        /// </summary>
        public static void InitializeLogonSettings(string path)
        {
            string connection = null;
            bool sharedServer = false;
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || separator < 0)
                {
                    continue;
                }
                string key = line.Substring(0, separator).Trim();
                string value = line.Substring(separator + 1).Trim();
                if (key.Equals("ConnectionString", StringComparison.OrdinalIgnoreCase))
                {
                    connection = value;
                }
                else if (key.Equals("SharedServer", StringComparison.OrdinalIgnoreCase))
                {
                    sharedServer = value.Equals("Yes", StringComparison.OrdinalIgnoreCase) || value.Equals("True", StringComparison.OrdinalIgnoreCase);
                }
            }
            if (string.IsNullOrEmpty(connection))
            {
                throw new InvalidDataException(string.Format("{0} holds no ConnectionString.", path));
            }
            connectionString = connection;
            IsSharedServer = sharedServer;
            log.InfoFormat("Logon settings read from {0}. Shared server: {1}", path, sharedServer);
        }

        /// <summary>
        /// A new connection that the caller opens.
        /// </summary>
        public static SqlConnection CreateConnection()
        {
            return new SqlConnection(connectionString);
        }
    }
}
