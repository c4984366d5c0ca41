using ALTALIX.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// Truck Class.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Truck : General
    {
        /// <summary>
        /// Gets or sets the truck identifier.
        /// </summary>
        public Guid TruckID { get; set; }
        /// <summary>
        /// Gets or sets the truck plate.
        /// </summary>
        public string TruckPlate { get; set; }

        /// <summary>
        /// Gets the Trucks.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        public static List<Truck> GetTrucks(SqlConnection scConnection)
        {
            // Get data table from database.
            DataTable dtTrucks = new DataTable();

            // An empty table yields an empty list, never null.
            List<Truck> lstTrucks = new List<Truck>();

            string strQuery = "SELECT * FROM [Truck];";

            // Loads every truck with no filter, so the whole table is held in memory.
            dtTrucks = GetDataTable(scConnection, strQuery);

            // If has data.
            if (dtTrucks.Rows.Count > 0)
            {
                // Add to list.
                foreach (DataRow drRow in dtTrucks.Rows)
                {
                    lstTrucks.Add(FromDataRow(drRow));
                }
            }
            return lstTrucks;
        }

        /// <summary>
        /// Gets the Truck.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strPlateNo">The plate number.</param>
        public static Truck GetTruck(SqlConnection scConnection, string strPlateNo)
        {
            // Get data table from database.
            DataTable dtTruck = new DataTable();
            // Unlike Trailer.GetTrailer, this returns null when no truck has the plate.
            Truck tTruck = null;

            string strQuery = "SELECT * FROM [Truck] WHERE [TruckPlate] = @TruckPlate;";

            dtTruck = GetDataTable(scConnection, strQuery, new SqlParameter("@TruckPlate", strPlateNo));

            // If has data.
            if (dtTruck.Rows.Count > 0)
            {
                // Fill object.
                tTruck = FromDataRow(dtTruck.Rows[0]);
            }
            return tTruck;
        }

        /// <summary>
        /// Inserts a new truck to the database.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strPlateNo">The plate no.</param>
        public static Truck Insert(SqlConnection scConnection, string strPlateNo)
        {
            Truck tTruck = null;
            // OUTPUT hands back the database-generated TruckID along with the stored plate.
            string strQuery = "INSERT INTO [Truck] ([TruckPlate]) OUTPUT Inserted.TruckID, Inserted.TruckPlate VALUES (@PlateNo);";

            using (SqlCommand scmCommand = new SqlCommand(strQuery, scConnection))
            {
                scmCommand.Parameters.Add("@PlateNo", SqlDbType.NVarChar).Value = strPlateNo;

                using (SqlDataReader ssdrTruck = scmCommand.ExecuteReader())
                {
                    // Fill the object from the data.
                    if (ssdrTruck.HasRows)
                    {
                        if (ssdrTruck.Read())
                        {
                            // Fill the object.
                            tTruck = FromDataReader(ssdrTruck);
                        }
                    }
                    ssdrTruck.Close();
                }
            }

            // Null when the insert returned no row.
            return tTruck;
        }

        /// <summary>
        /// Creates the Truck object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Truck FromDataRow(DataRow drRow)
        {
            // Columns missing from the row leave the default Guid.Empty or null plate.
            Truck tTruck = new Truck();

            if (CheckColumn(drRow, "TruckID"))
            {
                // Throws if TruckID holds DBNull, because Guid.Parse rejects an empty string.
                tTruck.TruckID = Guid.Parse(drRow["TruckID"].ToString());
            }
            if (CheckColumn(drRow, "TruckPlate"))
            {
                tTruck.TruckPlate = drRow["TruckPlate"].ToString();
            }

            return tTruck;
        }

        /// <summary>
        /// Creates the Truck object from the given datareader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static Truck FromDataReader(SqlDataReader drRow)
        {
            // The reader must already be on a row; this does not call Read.
            Truck tTruck = new Truck();

            if (CheckColumn(drRow, "TruckID"))
            {
                tTruck.TruckID = Guid.Parse(drRow["TruckID"].ToString());
            }
            if (CheckColumn(drRow, "TruckPlate"))
            {
                tTruck.TruckPlate = drRow["TruckPlate"].ToString();
            }

            return tTruck;
        }
    }
}
