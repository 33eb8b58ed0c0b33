// Stands in for the maker's shared library: queues updates for the resource-sharing system.
using System;
using System.Data.SqlClient;
using RalbeTec.Configuration;

namespace RalbeTec.ILLiad
{
    public static class Utility
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Queues the update as a row of EspUpdates.
        /// </summary>
        public static void AddEspUpdate(int transactionNumber, ProcessType processType, string systemId, string illNumber, string action)
        {
            log.InfoFormat("Queueing ESP update '{0}' for transaction {1}", action, transactionNumber);
            using (SqlConnection connection = Settings.CreateConnection())
            {
                SqlCommand insert = new SqlCommand("INSERT INTO EspUpdates (TransactionNumber, ProcessType, SystemID, ILLNumber, Action, DateTime) VALUES (@TransactionNumber, @ProcessType, @SystemID, @ILLNumber, @Action, @DateTime)", connection);
                insert.Parameters.AddWithValue("@TransactionNumber", transactionNumber);
                insert.Parameters.AddWithValue("@ProcessType", processType == ProcessType.DocDel ? "Doc Del" : processType.ToString());
                insert.Parameters.AddWithValue("@SystemID", systemId);
                insert.Parameters.AddWithValue("@ILLNumber", illNumber);
                insert.Parameters.AddWithValue("@Action", action);
                insert.Parameters.AddWithValue("@DateTime", DateTime.Now);
                connection.Open();
                insert.ExecuteNonQuery();
            }
        }
    }
}
