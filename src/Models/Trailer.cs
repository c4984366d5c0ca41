using ALTALIX.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// Trailer Class.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Trailer : General
    {
        /// <summary>
        /// Gets or sets the trailer identifier.
        /// </summary>
        public Guid TrailerID { get; set; }
        /// <summary>
        /// Gets or sets the trailer plate.
        /// </summary>
        public string TrailerPlate { get; set; }
        /// <summary>
        /// Gets or sets the truck identifier.
        /// </summary>
        public Guid TruckID { get; set; }

        /// <summary>
        /// Gets or sets the maximum bag count.
        /// </summary>
        public int MaxBags { get; set; } = 24;

        /// <summary>
        /// Gets the trailer name to display.
        /// </summary>
        public string TrailerName 
        { 
            // Built on each read from the current plate and bag count, so it follows later changes
            // to either.
            get 
            { 
                // For plate "AB123" with the default of 24 bags this reads "AB123 24 Bags"; a null
                // plate leaves a leading space.
                return $"{TrailerPlate} {MaxBags} Bags"; 
            } 
        }

        /// <summary>
        /// Gets the trailer by using its plate number.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strPlateNo">The plate no.</param>
        public static Trailer GetTrailer(SqlConnection scConnection, string strPlateNo)
        {
            // Get data table from database.
            DataTable dtTrailer = new DataTable();
            // A new empty Trailer is returned when no row matches, so callers get a non-null
            // object whose TrailerID is Guid.Empty rather than null.
            Trailer tTrailer = new Trailer();

            // The parameter name is spelled @TrailePlate here and in the SqlParameter below; both
            // must change together or the query fails.
            string strQuery = "SELECT * FROM [Trailer] WHERE [TrailerPlate] = @TrailePlate;";

            dtTrailer = GetDataTable(scConnection, strQuery, new SqlParameter("@TrailePlate", strPlateNo));

            // If has data.
            if (dtTrailer.Rows.Count > 0)
            {
                // Fill object.
                tTrailer = FromDataRow(dtTrailer.Rows[0]);
            }
            // Only the first matching row is used if several trailers share a plate.
            return tTrailer;
        }

        /// <summary>
        /// Gets the trailers by truck.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gTruckID">The Truck GUID.</param>
        public static List<Trailer> GetTrailers(SqlConnection scConnection, Guid gTruckID)
        {
            // Get data table from database.
            DataTable dtTrailers = new DataTable();

            List<Trailer> lstTrailers = new List<Trailer>();

            string strQuery = "SELECT * FROM [Trailer] WHERE [TruckID] = @TruckID;";

            // Returns an empty list, not null, when the truck has no trailers.
            dtTrailers = GetDataTable(scConnection, strQuery, new SqlParameter("@TruckID", gTruckID));

            // If has data.
            if (dtTrailers.Rows.Count > 0)
            {
                // Add to list.
                foreach (DataRow drRow in dtTrailers.Rows)
                {
                    lstTrailers.Add(FromDataRow(drRow));
                }
            }
            return lstTrailers;
        }

        /// <summary>
        /// Inserts a new trailer to the database.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strPlateNo">The sPlateNo.</param>
        /// <param name="gTruckID">The Truck GUID.</param>
        public static Trailer Insert(SqlConnection scConnection, string strPlateNo, Guid gTruckID)
        {
            Trailer tTrailer = null;
            // OUTPUT returns the row as stored, so the TrailerID set by the database is read back
            // without a second query.
            string strQuery = "INSERT INTO [Trailer] ([TrailerPlate], [TruckID]) OUTPUT Inserted.TrailerID, Inserted.TrailerPlate, Inserted.TruckID VALUES (@PlateNo, @TruckID);";

            using (SqlCommand scmCommand = new SqlCommand(strQuery, scConnection))
            {
                scmCommand.Parameters.Add("@PlateNo", SqlDbType.NVarChar).Value = strPlateNo;
                scmCommand.Parameters.Add("@TruckID", SqlDbType.UniqueIdentifier).Value = gTruckID;

                // Any SQL error from the insert surfaces here as an exception; the method does not
                // catch it.
                using (SqlDataReader ssdrTrailer = scmCommand.ExecuteReader())
                {
                    // Fill the object from the data.
                    if (ssdrTrailer.HasRows)
                    {
                        if (ssdrTrailer.Read())
                        {
                            // Fill the object.
                            tTrailer = FromDataReader(ssdrTrailer);
                        }
                    }
                    ssdrTrailer.Close();
                }
            }

            // Null when the insert produced no output row.
            return tTrailer;
        }

        /// <summary>
        /// Creates the Trailer object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Trailer FromDataRow(DataRow drRow)
        {
            // Only columns present in the row are copied; MaxBags is never read from the database
            // and keeps its default of 24.
            Trailer tTrailer = new Trailer();

            if (CheckColumn(drRow, "TrailerID"))
            {
                // Guid.Parse throws on DBNull, since its ToString is an empty string.
                tTrailer.TrailerID = Guid.Parse(drRow["TrailerID"].ToString());
            }
            if (CheckColumn(drRow, "TrailerPlate"))
            {
                tTrailer.TrailerPlate = drRow["TrailerPlate"].ToString();
            }
            if (CheckColumn(drRow, "TruckID"))
            {
                tTrailer.TruckID = Guid.Parse(drRow["TruckID"].ToString());
            }

            return tTrailer;
        }

        /// <summary>
        /// Creates the Trailer object from the given datareader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static Trailer FromDataReader(SqlDataReader drRow)
        {
            // Mirrors FromDataRow for a live reader; the reader must already be positioned on a
            // row by Read.
            Trailer tTrailer = new Trailer();

            if (CheckColumn(drRow, "TrailerID"))
            {
                tTrailer.TrailerID = Guid.Parse(drRow["TrailerID"].ToString());
            }
            if (CheckColumn(drRow, "TrailerPlate"))
            {
                tTrailer.TrailerPlate = drRow["TrailerPlate"].ToString();
            }
            if (CheckColumn(drRow, "TruckID"))
            {
                tTrailer.TruckID = Guid.Parse(drRow["TruckID"].ToString());
            }

            return tTrailer;
        }
    }
}
