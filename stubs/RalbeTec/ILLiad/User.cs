// Stands in for the maker's shared library: one patron of a Users table.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using RalbeTec.Configuration;

namespace RalbeTec.ILLiad
{
    public class User
    {
        private string cleared = string.Empty;

        /// <summary>
        /// Reads the patron from the Users table, or on a shared server from each parent site's
        /// Users table in turn, the first hit winning. A username found nowhere leaves every field
        /// empty.
        /// </summary>
        public User(string username)
        {
            Username = string.Empty;
            Location = string.Empty;
            List<string> tables = new List<string> { "Users" };
            if (Settings.IsSharedServer)
            {
                tables = new Sites().Parents.ConvertAll(site => string.Format("[{0}].Users", site.Replace("]", "]]")));
            }
            using (SqlConnection connection = Settings.CreateConnection())
            {
                connection.Open();
                foreach (string table in tables)
                {
                    SqlCommand select = new SqlCommand(string.Format("SELECT Username, NVTGC, Cleared FROM {0} WHERE Username = @Username", table), connection);
                    select.Parameters.AddWithValue("@Username", username);
                    using (SqlDataReader reader = select.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Username = Convert.ToString(reader["Username"]);
                            Location = Convert.ToString(reader["NVTGC"]);
                            cleared = Convert.ToString(reader["Cleared"]);
                            return;
                        }
                    }
                }
            }
        }

        public string Username { get; private set; }

        /// <summary>
        /// The patron's NVTGC: a site code or a branch location.
        /// </summary>
        public string Location { get; private set; }

        public bool IsCleared
        {
            get { return cleared.Equals("Yes", StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsBlocked
        {
            get { return cleared.Equals("B", StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsDisavowed
        {
            get { return cleared.Equals("DIS", StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsNew
        {
            get { return cleared.Equals("New", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
