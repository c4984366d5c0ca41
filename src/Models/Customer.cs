using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ALTALIX.Models
{
    /// <summary>
    /// Customer Class: the customers copied to the device.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Customer : General
    {
        public Guid CustomerID { get; set; }
        public string CustomerName { get; set; }

        /// <summary>
        /// Loads the Customers from Server to device.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="upbProgress">The UpdateProgressBar event.</param>
        /// <param name="urResult">The UpdateResult event.</param>
        /// <param name="eError">The Error event.</param>
        public static async Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            await sacConnection.CreateTableAsync<Customer>();
            List<Customer> lstCustomers = new List<Customer>();

            string strSQL = "SELECT CustomerID, CustomerName FROM [Customer];";
            try
            {
                DataTable dtCustomers = GetDataTable(scConnection, strSQL);

                int intTotalRecords = dtCustomers.Rows.Count;

                await sacConnection.ExecuteAsync("DELETE FROM Customer");
                for (int i = 0; i < intTotalRecords; i++)
                {
                    lstCustomers.Add(FromDataRow(dtCustomers.Rows[i]));
                    upbProgress(i + 1, intTotalRecords, "Customer");
                }
            }
            catch (Exception e)
            {
                eError("Customer", e);
            }
            finally
            {
                urResult("Customer");
            }

            return await sacConnection.InsertAllAsync(lstCustomers, true);
        }

        /// <summary>
        /// Creates the Customer object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Customer FromDataRow(DataRow drRow)
        {
            Customer cCustomer = new Customer();

            if (CheckColumn(drRow, "CustomerID")) { cCustomer.CustomerID = Guid.Parse(drRow["CustomerID"].ToString()); }
            if (CheckColumn(drRow, "CustomerName")) { cCustomer.CustomerName = drRow["CustomerName"].ToString(); }

            return cCustomer;
        }
    }
}
