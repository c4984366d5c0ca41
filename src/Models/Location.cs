using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ALTALIX.Models
{
    /// <summary>
    /// Location Class: an aisle and row of a warehouse where bags are stored.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Location : General
    {
        public Guid LocationID { get; set; }
        public Guid WarehouseID { get; set; }
        public string AisleNumber { get; set; }
        public int RowNumber { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// Loads the Locations from Server to device.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="upbProgress">The UpdateProgressBar event.</param>
        /// <param name="urResult">The UpdateResult event.</param>
        /// <param name="eError">The Error event.</param>
        public static async Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            await sacConnection.CreateTableAsync<Location>();
            List<Location> lstLocations = new List<Location>();

            string strSQL = "SELECT LocationID, WarehouseID, AisleNumber, RowNumber, Destination FROM [Location];";
            try
            {
                DataTable dtLocations = GetDataTable(scConnection, strSQL);

                int intTotalRecords = dtLocations.Rows.Count;

                await sacConnection.ExecuteAsync("DELETE FROM Location");
                for (int i = 0; i < intTotalRecords; i++)
                {
                    lstLocations.Add(FromDataRow(dtLocations.Rows[i]));
                    upbProgress(i + 1, intTotalRecords, "Location");
                }
            }
            catch (Exception e)
            {
                eError("Location", e);
            }
            finally
            {
                urResult("Location");
            }

            return await sacConnection.InsertAllAsync(lstLocations, true);
        }

        /// <summary>
        /// Gets the Locations of the warehouse from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="gWarehouseID">The warehouse.</param>
        public static async Task<List<Location>> GetLocations(SQLiteAsyncConnection sacConnection, Guid gWarehouseID)
        {
            await sacConnection.CreateTableAsync<Location>();
            return await sacConnection.Table<Location>().Where(o => o.WarehouseID == gWarehouseID).ToListAsync();
        }

        /// <summary>
        /// Gets the distinct aisles of the locations, in order.
        /// </summary>
        /// <param name="lstLocations">The locations.</param>
        public static List<string> GetAisles(List<Location> lstLocations)
        {
            return lstLocations.Select(l => l.AisleNumber).Distinct().OrderBy(a => a).ToList();
        }

        /// <summary>
        /// Gets the distinct rows of the aisle, in order.
        /// </summary>
        /// <param name="lstLocations">The locations.</param>
        /// <param name="strAisle">The aisle.</param>
        public static List<int> GetRows(List<Location> lstLocations, string strAisle)
        {
            return lstLocations.Where(l => l.AisleNumber == strAisle).Select(l => l.RowNumber).Distinct().OrderBy(r => r).ToList();
        }

        /// <summary>
        /// Records a request for bag labels at the location; returns the rows stored, or -1 when it fails.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gLocationID">The location.</param>
        /// <param name="intQty">The number of labels.</param>
        public static int BagRequest(SqlConnection scConnection, Guid gLocationID, int intQty)
        {
            try
            {
                return Query(scConnection, "INSERT INTO [BagRequest] ([LocationID],[BagRequestQty],[BagRequestDate]) VALUES (@LocationID, @BagRequestQty, CURRENT_TIMESTAMP);",
                    new SqlParameter("@LocationID", gLocationID), new SqlParameter("@BagRequestQty", intQty));
            }
            catch (SqlException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Creates the Location object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Location FromDataRow(DataRow drRow)
        {
            Location lLocation = new Location();

            if (CheckColumn(drRow, "LocationID")) { lLocation.LocationID = Guid.Parse(drRow["LocationID"].ToString()); }
            if (CheckColumn(drRow, "WarehouseID")) { lLocation.WarehouseID = Guid.Parse(drRow["WarehouseID"].ToString()); }
            if (CheckColumn(drRow, "AisleNumber")) { lLocation.AisleNumber = drRow["AisleNumber"].ToString(); }
            if (CheckColumn(drRow, "RowNumber")) { lLocation.RowNumber = Convert.ToInt32(drRow["RowNumber"].ToString()); }
            if (CheckColumn(drRow, "Destination")) { lLocation.Destination = drRow["Destination"].ToString(); }

            return lLocation;
        }

        /// <summary>
        /// Creates the Location object from the given data reader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static Location FromDataReader(SqlDataReader drRow)
        {
            Location lLocation = new Location();

            if (CheckColumn(drRow, "LocationID")) { lLocation.LocationID = Guid.Parse(drRow["LocationID"].ToString()); }
            if (CheckColumn(drRow, "WarehouseID")) { lLocation.WarehouseID = Guid.Parse(drRow["WarehouseID"].ToString()); }
            if (CheckColumn(drRow, "AisleNumber")) { lLocation.AisleNumber = drRow["AisleNumber"].ToString(); }
            if (CheckColumn(drRow, "RowNumber")) { lLocation.RowNumber = Convert.ToInt32(drRow["RowNumber"].ToString()); }
            if (CheckColumn(drRow, "Destination")) { lLocation.Destination = drRow["Destination"].ToString(); }

            return lLocation;
        }

        /// <summary>
        /// An aisle as a picker shows it.
        /// </summary>
        public class AisleObject
        {
            public AisleObject(string strDisplayText, string strValue)
            {
                DisplayText = strDisplayText;
                Value = strValue;
            }

            public string DisplayText { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// A row as a picker shows it.
        /// </summary>
        public class RowObject
        {
            public RowObject(string strDisplayText, int intValue)
            {
                DisplayText = strDisplayText;
                Value = intValue;
            }

            public string DisplayText { get; set; }
            public int Value { get; set; }
        }
    }
}
