// Stands in for the maker's shared library: one request of the Transactions table.
using System;
using System.Data.SqlClient;
using RalbeTec.Configuration;

namespace RalbeTec.ILLiad
{
    public class Transaction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loads the request; an unknown number throws ApplicationException.
        /// </summary>
        public Transaction(int transactionNumber)
        {
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand select = new SqlCommand("SELECT * FROM Transactions WHERE TransactionNumber = @TransactionNumber", connection);
                select.Parameters.AddWithValue("@TransactionNumber", transactionNumber);
                connection.Open();
                using (SqlDataReader reader = select.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new ApplicationException(string.Format("Transaction {0} was not found.", transactionNumber));
                    }
                    TransactionNumber = Convert.ToInt32(reader["TransactionNumber"]);
                    TransactionStatus = Convert.ToString(reader["TransactionStatus"]);
                    Username = Convert.ToString(reader["Username"]);
                    string processType = Convert.ToString(reader["ProcessType"]);
                    if (processType.Length > 0)
                    {
                        ProcessType = (ProcessType)Enum.Parse(typeof(ProcessType), processType.Replace(" ", ""), true);
                    }
                    RequestType = string.Equals(Convert.ToString(reader["RequestType"]), "Article", StringComparison.OrdinalIgnoreCase) ? RequestType.Article : RequestType.Loan;
                    DueDate = ReadDate(reader["DueDate"]);
                    if (!(reader["RenewalsAllowed"] is DBNull))
                    {
                        RenewalsAllowed = string.Equals(Convert.ToString(reader["RenewalsAllowed"]), "Yes", StringComparison.OrdinalIgnoreCase);
                    }
                    RenewalsBegin = ReadDate(reader["RenewalsBegin"]);
                    RenewalsEnd = ReadDate(reader["RenewalsEnd"]);
                    Pieces = reader["Pieces"] is DBNull ? 0 : Convert.ToInt32(reader["Pieces"]);
                    SystemId = Convert.ToString(reader["SystemID"]);
                    IllNumber = Convert.ToString(reader["ILLNumber"]);
                }
            }
        }

        public int TransactionNumber { get; private set; }

        public string TransactionStatus { get; private set; }

        public string Username { get; private set; }

        public ProcessType? ProcessType { get; private set; }

        public RequestType RequestType { get; private set; }

        public DateTime? DueDate { get; private set; }

        public bool? RenewalsAllowed { get; private set; }

        public DateTime? RenewalsBegin { get; private set; }

        public DateTime? RenewalsEnd { get; private set; }

        public int Pieces { get; private set; }

        public string SystemId { get; private set; }

        public string IllNumber { get; private set; }

        private static DateTime? ReadDate(object value)
        {
            return value is DBNull ? (DateTime?)null : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Changes the status and records the change in Tracking.
        /// </summary>
        public static void SetStatus(int transactionNumber, string status, string staffUsername)
        {
            log.InfoFormat("Transaction {0} status set to '{1}' by {2}", transactionNumber, status, staffUsername);
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand update = new SqlCommand("UPDATE Transactions SET TransactionStatus = @Status WHERE TransactionNumber = @TransactionNumber", connection);
                update.Parameters.AddWithValue("@Status", status);
                update.Parameters.AddWithValue("@TransactionNumber", transactionNumber);
                SqlCommand track = new SqlCommand("INSERT INTO Tracking (TransactionNumber, ChangedTo, ChangedBy, DateTime) VALUES (@TransactionNumber, @Status, @StaffUsername, @DateTime)", connection);
                track.Parameters.AddWithValue("@TransactionNumber", transactionNumber);
                track.Parameters.AddWithValue("@Status", status);
                track.Parameters.AddWithValue("@StaffUsername", staffUsername);
                track.Parameters.AddWithValue("@DateTime", DateTime.Now);
                connection.Open();
                update.ExecuteNonQuery();
                track.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes one column of the request.
        /// </summary>
        public static void SetFieldValue(int transactionNumber, string field, string value)
        {
            if (log.IsDebugEnabled) { log.DebugFormat("Transaction {0}: {1} set to '{2}'", transactionNumber, field, value); }
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand update = new SqlCommand(string.Format("UPDATE Transactions SET [{0}] = @Value WHERE TransactionNumber = @TransactionNumber", field.Replace("]", "]]")), connection);
                update.Parameters.AddWithValue("@Value", value);
                update.Parameters.AddWithValue("@TransactionNumber", transactionNumber);
                connection.Open();
                update.ExecuteNonQuery();
            }
        }
    }
}
