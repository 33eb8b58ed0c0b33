// Stands in for the maker's shared library: one staff account of the Staff table.
using System.Data.SqlClient;
using RalbeTec.Configuration;

namespace RalbeTec.ILLiad.Results
{
    public class StaffUser
    {
        private readonly string username;

        public StaffUser(string username)
        {
            this.username = username;
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand select = new SqlCommand("SELECT Password FROM Staff WHERE Username = @Username", connection);
                select.Parameters.AddWithValue("@Username", username);
                connection.Open();
                Password = select.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// The stored hash, as Password.Encrypt gives it.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Writes the password back to the Staff row.
        /// </summary>
        public void Save()
        {
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand update = new SqlCommand("UPDATE Staff SET Password = @Password WHERE Username = @Username", connection);
                update.Parameters.AddWithValue("@Password", Password);
                update.Parameters.AddWithValue("@Username", username);
                connection.Open();
                update.ExecuteNonQuery();
            }
        }
    }
}
