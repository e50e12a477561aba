// Stand-in for Microsoft's Data Access Application Block (Microsoft.ApplicationBlocks.Data),
// which no registry serves: the three SqlHelper calls the project makes, handed on to
// System.Data.SqlClient.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = Command(conn, commandType, commandText, commandParameters))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The reader closes its connection when it is closed.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();
                return Command(conn, commandType, commandText, commandParameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Fills dataSet; the result sets are named by tableNames in order.
        /// </summary>
        public static void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, params SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = Command(conn, commandType, commandText, commandParameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                for (int i = 0; i < tableNames.Length; i++)
                {
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
                }
                adapter.Fill(dataSet);
            }
        }

        private static SqlCommand Command(SqlConnection conn, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand(commandText, conn) { CommandType = commandType };
            // Parameters are added as given. The application block turns a null Value on an input
            // parameter into DBNull.Value; this stub does not.
            if (commandParameters != null) cmd.Parameters.AddRange(commandParameters);
            return cmd;
        }
    }
}
