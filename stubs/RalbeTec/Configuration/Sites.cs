// Stands in for the maker's shared library: the sites of a shared server.
using System.Collections.Generic;
using System.Data.SqlClient;

namespace RalbeTec.Configuration
{
    public class Sites
    {
        /// <summary>
        /// Reads the parent site codes: the schemas other than dbo that hold a Users table.
        /// </summary>
        public Sites()
        {
            Parents = new List<string>();
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand select = new SqlCommand("SELECT DISTINCT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Users' AND TABLE_SCHEMA <> 'dbo' ORDER BY TABLE_SCHEMA", connection);
                connection.Open();
                using (SqlDataReader reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Parents.Add(reader.GetString(0));
                    }
                }
            }
        }

        public List<string> Parents { get; private set; }

        /// <summary>
        /// A parent site is its own parent; a branch location maps through SiteLocations. Any
        /// other location gives an empty string.
        /// </summary>
        public string GetParent(string location)
        {
            if (Parents.Contains(location))
            {
                return location;
            }
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand select = new SqlCommand("SELECT ParentSite FROM SiteLocations WHERE Location = @Location", connection);
                select.Parameters.AddWithValue("@Location", location);
                connection.Open();
                return select.ExecuteScalar() as string ?? string.Empty;
            }
        }

        public static string GetParentSiteCode(string location)
        {
            return new Sites().GetParent(location);
        }
    }
}
