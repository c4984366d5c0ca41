using System;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// Reports the progress of a table download: the row reached, the row count and the table.
    /// </summary>
    public delegate void UpdateProgressBar(int intCurrStep, int intTotalSteps, string strTableName);

    /// <summary>
    /// Reports that a table download has finished.
    /// </summary>
    public delegate void UpdateResult(string strTableName);

    /// <summary>
    /// Reports that a table download has failed.
    /// </summary>
    public delegate void Error(string strTableName, Exception ex);

    /// <summary>
    /// General Class, base of the models: column checks and the shared SQL Server calls.
    /// </summary>
    public class General
    {
        /// <summary>
        /// The seconds a connection test waits when the caller names none.
        /// </summary>
        private const int DEFAULT_TEST_SECONDS = 5;

        /// <summary>
        /// Returns true when the row has the column and it holds a value (not DBNull).
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        /// <param name="strColumnName">The Column Name.</param>
        public static bool CheckColumn(DataRow drRow, string strColumnName)
        {
            return drRow.Table.Columns.Contains(strColumnName) && !drRow.IsNull(strColumnName);
        }

        /// <summary>
        /// Returns true when the reader's row has the column and it holds a value (not DBNull).
        /// </summary>
        /// <param name="sdrRow">The Data Reader.</param>
        /// <param name="strColumnName">The Column Name.</param>
        public static bool CheckColumn(SqlDataReader sdrRow, string strColumnName)
        {
            for (int intIndex = 0; intIndex < sdrRow.FieldCount; intIndex++)
            {
                if (string.Equals(sdrRow.GetName(intIndex), strColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    return !sdrRow.IsDBNull(intIndex);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the query on the open connection and returns its rows.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strQuery">The Query.</param>
        /// <param name="aspParameters">The Parameters.</param>
        public static DataTable GetDataTable(SqlConnection scConnection, string strQuery, params SqlParameter[] aspParameters)
        {
            DataTable dtTable = new DataTable();

            using (SqlCommand scmCommand = new SqlCommand(strQuery, scConnection))
            {
                scmCommand.Parameters.AddRange(aspParameters);

                using (SqlDataAdapter sdaAdapter = new SqlDataAdapter(scmCommand))
                {
                    sdaAdapter.Fill(dtTable);
                }
            }

            return dtTable;
        }

        /// <summary>
        /// Runs the statement on the open connection and returns the rows affected.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strQuery">The Query.</param>
        /// <param name="aspParameters">The Parameters.</param>
        public static int Query(SqlConnection scConnection, string strQuery, params SqlParameter[] aspParameters)
        {
            using (SqlCommand scmCommand = new SqlCommand(strQuery, scConnection))
            {
                scmCommand.Parameters.AddRange(aspParameters);

                return scmCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns whether a connection opens with the connection string.
        /// </summary>
        /// <param name="strConnectionString">The SQL connection string.</param>
        public static bool TestConnection(string strConnectionString)
        {
            return TestConnection(strConnectionString, DEFAULT_TEST_SECONDS, false);
        }

        /// <summary>
        /// Returns whether a connection opens with the connection string within the seconds given.
        /// </summary>
        /// <param name="strConnectionString">The SQL connection string.</param>
        /// <param name="intSeconds">The seconds to wait.</param>
        public static bool TestConnection(string strConnectionString, int intSeconds)
        {
            return TestConnection(strConnectionString, intSeconds, false);
        }

        /// <summary>
        /// Returns whether a connection opens with the connection string.
        /// </summary>
        /// <param name="strConnectionString">The SQL connection string.</param>
        /// <param name="blnThrowException">Throw the failure instead of answering false.</param>
        public static bool TestConnection(string strConnectionString, bool blnThrowException)
        {
            return TestConnection(strConnectionString, DEFAULT_TEST_SECONDS, blnThrowException);
        }

        /// <summary>
        /// Returns whether a connection opens with the connection string within the seconds given.
        /// </summary>
        /// <param name="strConnectionString">The SQL connection string.</param>
        /// <param name="intSeconds">The seconds to wait.</param>
        /// <param name="blnThrowException">Throw the failure instead of answering false.</param>
        public static bool TestConnection(string strConnectionString, int intSeconds, bool blnThrowException)
        {
            try
            {
                SqlConnectionStringBuilder scsbBuilder = new SqlConnectionStringBuilder(strConnectionString) { ConnectTimeout = intSeconds };

                using (SqlConnection scConnection = new SqlConnection(scsbBuilder.ConnectionString))
                {
                    scConnection.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                if (blnThrowException)
                {
                    throw;
                }

                return false;
            }
        }
    }
}
