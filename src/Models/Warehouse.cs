using SQLite;
using ALTALIX.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ALTALIX.Models
{
    /// <summary>
    /// Warehouse Class.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Warehouse : General
    {
        /// <summary>
        /// Gets or sets the warehouse identifier.
        /// </summary>
        public Guid WarehouseID { get; set; }
        /// <summary>
        /// Gets or sets the name of the warehouse.
        /// </summary>
        public string WarehouseName { get; set; }

        /// <summary>
        /// Loads the Warehouses from Server to device.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="upbProgress">The UpdateProgressBar event.</param>
        /// <param name="urResult">The UpdateResult event.</param>
        /// <param name="eError">The Error event.</param>
        public static async Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // Create the objects.
            List<Warehouse> lstWarehouses = new List<Warehouse>();

            // Get total records for progress bar.
            try
            {
                // Get data table from main server.
                DataTable dtWarehouse = GetWarehousesTable(scConnection);

                // Get total record count.
                int intTotalRecords = dtWarehouse.Rows.Count;

                // Remove all data from local database.
                await RemoveAll(sacConnection);

                // Add all records to a list of objects.
                for (int intRowIndex = 0; intRowIndex < intTotalRecords; intRowIndex++)
                {
                    // The server table is fully read before any local rows are written back.
                    DataRow drRow = dtWarehouse.Rows[intRowIndex];

                    lstWarehouses.Add(FromDataRow(drRow));

                    // Progress bar.
                    upbProgress(intRowIndex + 1, intTotalRecords, "Warehouse");
                }
            }
            catch (Exception ex)
            {
                // On a server error the catch leaves the list holding only rows read so far; the
                // local table may already be empty, and the partial list is still inserted below.
                eError("Warehouse", ex);
            }
            finally
            {
                // Notify data has been downloaded.
                urResult("Warehouse");
            }

            // Insert all into local DB.
            return await InsertAll(sacConnection, lstWarehouses);
        }

        /// <summary>
        /// Gets the Warehouses as a data table from the server.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        public static DataTable GetWarehousesTable(SqlConnection scConnection)
        {
            // Get data table from database.
            DataTable dtWarehouses = new DataTable("Warehouse");

            // Only the two mapped columns are selected, so extra server columns never reach the
            // local table.
            string strQuery = "SELECT WarehouseID, WarehouseName FROM [Warehouse];";

            using (SqlCommand scmCommand = new SqlCommand(strQuery, scConnection))
            {
                using (SqlDataAdapter dtDataAdapter = new SqlDataAdapter(scmCommand))
                {
                    dtDataAdapter.Fill(dtWarehouses);
                }
            }

            return dtWarehouses;
        }

        /// <summary>
        /// Creates the Warehouse object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Warehouse FromDataRow(DataRow drRow)
        {
            // Fields stay at defaults for any column not present in the row.
            Warehouse wWarehouse = new Warehouse();

            if (CheckColumn(drRow, "WarehouseID"))
            {
                wWarehouse.WarehouseID = Guid.Parse(drRow["WarehouseID"].ToString());
            }
            if (CheckColumn(drRow, "WarehouseName"))
            {
                wWarehouse.WarehouseName = drRow["WarehouseName"].ToString();
            }

            return wWarehouse;
        }

        /// <summary>
        /// Creates the Warehouse object from the given datareader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static Warehouse FromDataReader(SqlDataReader drRow)
        {
            Warehouse wWarehouse = new Warehouse();

            if (CheckColumn(drRow, "WarehouseID"))
            {
                wWarehouse.WarehouseID = Guid.Parse(drRow["WarehouseID"].ToString());
            }
            if (CheckColumn(drRow, "WarehouseName"))
            {
                wWarehouse.WarehouseName = drRow["WarehouseName"].ToString();
            }

            return wWarehouse;
        }

        /// <summary>
        /// Gets the Warehouses from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        public static async Task<List<Warehouse>> GetWarehouses(SQLiteAsyncConnection sacConnection)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // An empty local table yields an empty list.
            return await sacConnection.Table<Warehouse>().ToListAsync();
        }

        /// <summary>
        /// Gets the Warehouse from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="strWarehouseName">The Warehouse name.</param>
        public static async Task<Warehouse> GetWarehouse(SQLiteAsyncConnection sacConnection, string strWarehouseName)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // Returns null when no warehouse has that exact name; the match is case-sensitive as
            // SQLite compares it.
            return await sacConnection.Table<Warehouse>().FirstOrDefaultAsync(o => o.WarehouseName == strWarehouseName);
        }

        /// <summary>
        /// Inserts the WarehouseItem into the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="wWarehouse">The Warehouse.</param>
        public static async Task<int> Insert(SQLiteAsyncConnection sacConnection, Warehouse wWarehouse)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // Replaces an existing row with the same primary key rather than failing on a
            // duplicate.
            return await sacConnection.InsertOrReplaceAsync(wWarehouse);
        }

        /// <summary>
        /// Inserts the all Warehouse into the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="lstWarehouses">The Warehouses.</param>
        public static async Task<int> InsertAll(SQLiteAsyncConnection sacConnection, List<Warehouse> lstWarehouses)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // Returns the number of rows inserted; an empty list inserts nothing and returns 0.
            return await sacConnection.InsertAllAsync(lstWarehouses);
        }

        /// <summary>
        /// Removes the Warehouse from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="wWarehouse">The Warehouse.</param>
        public static async Task<int> Remove(SQLiteAsyncConnection sacConnection, Warehouse wWarehouse)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // The delete is by primary key, so the object must carry the key of a stored row.
            return await sacConnection.DeleteAsync(wWarehouse);
        }

        /// <summary>
        /// Removes all Warehouse from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        public static async Task<int> RemoveAll(SQLiteAsyncConnection sacConnection)
        {
            // Create the Warehouse table if it does not exist.
            await sacConnection.CreateTableAsync<Warehouse>();

            // Clears every row but keeps the table, so later inserts need no schema rebuild.
            return await sacConnection.ExecuteAsync("DELETE FROM Warehouse");
        }
    }
}
