// Stands in for the maker's shared library: the customization keys of an install or of one site.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace RalbeTec.Configuration
{
    public class Customization
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string site;
        private readonly Dictionary<string, string> cache = new Dictionary<string, string>();

        private Customization(string site)
        {
            this.site = site;
            CacheEnabled = true;
        }

        /// <summary>
        /// When true, a key read once is kept in this instance; when false, every read goes to
        /// the database.
        /// </summary>
        public bool CacheEnabled { get; set; }

        /// <summary>
        /// The install's keys, stored with an empty NVTGC.
        /// </summary>
        public static Customization Create()
        {
            return new Customization(string.Empty);
        }

        public static Customization Create(string site)
        {
            return new Customization(site);
        }

        public bool ReadBoolean(string key, bool defaultValue)
        {
            string value = Read(key);
            if (value == null)
            {
                return defaultValue;
            }
            return value.Equals("Yes", StringComparison.OrdinalIgnoreCase) || value.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        public int ReadInteger(string key, int defaultValue)
        {
            string value = Read(key);
            return value == null ? defaultValue : int.Parse(value);
        }

        /// <summary>
        /// The stored value, or null when the key is missing.
        /// </summary>
        private string Read(string key)
        {
            string value;
            if (CacheEnabled && cache.TryGetValue(key, out value))
            {
                return value;
            }
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand select = new SqlCommand("SELECT Value FROM Customization WHERE CustKey = @CustKey AND NVTGC = @NVTGC", connection);
                select.Parameters.AddWithValue("@CustKey", key);
                select.Parameters.AddWithValue("@NVTGC", site);
                connection.Open();
                value = select.ExecuteScalar() as string;
            }
            if (log.IsDebugEnabled) { log.DebugFormat("Customization key {0} for site '{1}': {2}", key, site, value); }
            if (CacheEnabled)
            {
                cache[key] = value;
            }
            return value;
        }
    }
}
