/*
 * Reads and updates warehouse bag records in SQL Server and turns result rows into Bag objects
 * along with their related sample, location, loading, truck, order and status objects. The
 * single-bag lookups share one joined SELECT and keep only the first row. The update methods run a
 * parameterised UPDATE through the inherited Query helper, then re-read the bag by its BagID so
 * callers get the stored state back. FromDataRow and FromDataReader build every nested object from
 * the same flat row, so the column names chosen in the SELECT lists decide what gets filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using SQLite;
using ALTALIX.Exceptions;

namespace ALTALIX.Models
{
    /// <summary>
    /// Holds one bag row plus the related objects built from the same query row. The static members
    /// take their SqlConnection from the caller rather than creating one.
    /// </summary>
    public class Bag : General
    {
        #region Instance Variables

        /// <summary>
        /// Guid key of the bag. UnPick matches bags by this value, while the lookups and the other
        /// updates match on BagID.
        /// </summary>
        public Guid BagGuid { get; set; }
        /// <summary>
        /// Text identifier that scans and searches supply. GetBagByBagID and every update method
        /// filter on it.
        /// </summary>
        public string BagID { get; set; }
        public Sample Sample { get; set; }
        public string ProductCode { get; set; }
        public string ProductDescription { get; set; }
        public decimal BagWeight { get; set; }
        public Location Location { get; set; }
        public LoadingDetail LoadingDetail { get; set; }
        public Truck Truck { get; set; }
        public OrderDetail OrderDetail { get; set; }
        public Status Status { get; set; }

        #region View Generation Only Properties
        /// <summary>
        /// Not read from or written to the database by this class. FromDataRow and FromDataReader
        /// leave it false, so only view code sets it.
        /// </summary>
        public bool IsTicked { get; set; }
        #endregion

        #endregion

        #region Queries
        /// <summary>
        /// Finds the bag whose linked sample has the given code. The WHERE tests s.SampleCode, so a
        /// bag without a sample row never matches even though Sample is LEFT JOINed. Returns null
        /// when nothing matches and the first row when several do.
        /// </summary>
        public static Bag GetBagBySampleID(SqlConnection scConnection, string strSampleCode)
        {
            Bag bBag = null;

            // l.*, t.* and st.* bring every Location, Truck and Status column so their converters
            // can find their own columns by name in the one flat row. OrderID here comes from the
            // Order table, reached by matching od.OrderID to o.OrderGuid.
            string strSQLQuery = "SELECT " +
                                        "b.[BagGuid], b.[BagID], b.[SampleGuid], s.[SampleCode], b.[ProductCode], p.[ProductDescription], b.[BagWeight], l.*, ld.[LoadingDetailID], t.*, od.[OrderDetailID], st.*, o.OrderID " +
                                    "FROM [Bag] b " +
                                        "LEFT JOIN [Product] p " +
                                            "ON p.ProductCode = b.ProductCode " +
                                        "LEFT JOIN [Sample] s " +
                                            "ON s.SampleGuid = b.SampleGuid " +
                                        "LEFT JOIN [SampleState] ss " +
                                            "ON ss.SampleStateID = s.SampleStateID " +
                                        "LEFT JOIN [Location] l " +
                                            "ON l.LocationID = b.LocationID " +
                                        "LEFT JOIN [LoadingDetail] ld " +
                                            "ON ld.LoadingDetailID = b.LoadingDetailID " +
                                        "LEFT JOIN [Truck] t " +
                                            "ON t.TruckID = b.TruckID " +
                                        "LEFT JOIN [OrderDetail] od " +
                                            "ON od.OrderDetailID = b.OrderDetailID " +
                                        "LEFT JOIN [Order] o " +
                                            "ON o.OrderGuid = od.OrderID " +
                                        "LEFT JOIN [Status] st " +
                                            "ON st.StatusID = b.StatusID " +
                                    "WHERE s.SampleCode = @SampleCode;";

            DataTable dt = GetDataTable(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@SampleCode", strSampleCode) });

            // An empty result leaves bBag null, which ProcessBag treats as not found.
            if (dt.Rows.Count > 0)
            {
                bBag = FromDataRow(dt.Rows[0]);
            }

            return bBag;
        }

        /// <summary>
        /// Runs the same SELECT as GetBagBySampleID but filters on BagID only, so it finds the bag
        /// in any warehouse. The update methods use it to re-read the row they changed.
        /// </summary>
        public static Bag GetBagByBagID(SqlConnection scConnection, string strBagID)
        {
            Bag bBag = null;

            string strSQLQuery = "SELECT " +
                                        "b.[BagGuid], b.[BagID], b.[SampleGuid], s.[SampleCode], b.[ProductCode], p.[ProductDescription], b.[BagWeight], l.*, ld.[LoadingDetailID], t.*, od.[OrderDetailID], st.*, o.OrderID " +
                                    "FROM [Bag] b " +
                                        "LEFT JOIN [Product] p " +
                                            "ON p.ProductCode = b.ProductCode " +
                                        "LEFT JOIN [Sample] s " +
                                            "ON s.SampleGuid = b.SampleGuid " +
                                        "LEFT JOIN [SampleState] ss " +
                                            "ON ss.SampleStateID = s.SampleStateID " +
                                        "LEFT JOIN [Location] l " +
                                            "ON l.LocationID = b.LocationID " +
                                        "LEFT JOIN [LoadingDetail] ld " +
                                            "ON ld.LoadingDetailID = b.LoadingDetailID " +
                                        "LEFT JOIN [Truck] t " +
                                            "ON t.TruckID = b.TruckID " +
                                        "LEFT JOIN [OrderDetail] od " +
                                            "ON od.OrderDetailID = b.OrderDetailID " +
                                        "LEFT JOIN [Order] o " +
                                            "ON o.OrderGuid = od.OrderID " +
                                        "LEFT JOIN [Status] st " +
                                            "ON st.StatusID = b.StatusID " +
                                    "WHERE b.BagID = @BagID;";

            DataTable dt = GetDataTable(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@BagID", strBagID) });

            if (dt.Rows.Count > 0)
            {
                bBag = FromDataRow(dt.Rows[0]);
            }

            return bBag;
        }

        public static Bag GetBagByBagID(SqlConnection scConnection, string strBagID, Guid gWarehouseID)
        {
            Bag bBag = null;

            string strSQLQuery = "SELECT " +
                                        "b.[BagGuid], b.[BagID], b.[SampleGuid], s.[SampleCode], b.[ProductCode], p.[ProductDescription], b.[BagWeight], l.*, ld.[LoadingDetailID], t.*, od.[OrderDetailID], st.*, o.OrderID " +
                                    "FROM [Bag] b " +
                                        "LEFT JOIN [Product] p " +
                                            "ON p.ProductCode = b.ProductCode " +
                                        "LEFT JOIN [Sample] s " +
                                            "ON s.SampleGuid = b.SampleGuid " +
                                        "LEFT JOIN [SampleState] ss " +
                                            "ON ss.SampleStateID = s.SampleStateID " +
                                        "LEFT JOIN [Location] l " +
                                            "ON l.LocationID = b.LocationID " +
                                        "LEFT JOIN [LoadingDetail] ld " +
                                            "ON ld.LoadingDetailID = b.LoadingDetailID " +
                                        "LEFT JOIN [Truck] t " +
                                            "ON t.TruckID = b.TruckID " +
                                        "LEFT JOIN [OrderDetail] od " +
                                            "ON od.OrderDetailID = b.OrderDetailID " +
                                        "LEFT JOIN [Order] o " +
                                            "ON o.OrderGuid = od.OrderID " +
                                        "LEFT JOIN [Status] st " +
                                            "ON st.StatusID = b.StatusID " +
                                    "WHERE b.BagID = @BagID AND l.WarehouseID = @WarehouseID;";

            DataTable dt = GetDataTable(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@BagID", strBagID), new SqlParameter("@WarehouseID", gWarehouseID) });

            if (dt.Rows.Count > 0)
            {
                bBag = FromDataRow(dt.Rows[0]);
            }

            return bBag;
        }

        /// <summary>
        /// Moves the bag to the given location and, in the same UPDATE, sets its status to the
        /// first Status row described as 'Complete'. If no such row exists, the subquery yields
        /// NULL and StatusID is cleared. Returns the re-read bag, or null when no bag has that
        /// BagID.
        /// </summary>
        public static Bag UpdateLocation(SqlConnection scConnection, string strBagID, Guid gLocationID)
        {
            string strSQLQuery = "UPDATE [Bag] SET [LocationID] = @LocationID, [StatusID] = (SELECT TOP(1) [StatusID] FROM [Status] WHERE [StatusDescription] = 'Complete') WHERE [BagID] = @BagID";

            Query(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@BagID", strBagID), new SqlParameter("@LocationID", gLocationID) });

            return GetBagByBagID(scConnection, strBagID);
        }

        /// <summary>
        /// Writes the truck, trailer and loading detail IDs in one UPDATE and returns the bag as
        /// re-read by BagID.
        /// </summary>
        public static Bag Load(SqlConnection scConnection, string strBagID, Guid gTruckID, Guid gTrailerID, Guid gLoadingDetailID)
        {
            string strSQLQuery = "UPDATE [Bag] SET [TruckID] = @TruckID, [TrailerID] = @TrailerID, [LoadingDetailID] = @LoadingDetailID WHERE [BagID] = @BagID";

            Query(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@BagID", strBagID), new SqlParameter("@TruckID", gTruckID), new SqlParameter("@TrailerID", gTrailerID), new SqlParameter("@LoadingDetailID", gLoadingDetailID) });

            return GetBagByBagID(scConnection, strBagID);
        }

        /// <summary>
        /// Sets the status directly from the given ID, unlike UpdateLocation, which looks it up by
        /// description. Returns the re-read bag.
        /// </summary>
        public static Bag UpdateStatus(SqlConnection scConnection, string strBagID, Guid gStatusID)
        {
            string strSQLQuery = "UPDATE [Bag] SET [StatusID] = @StatusID WHERE [BagID] = @BagID";

            Query(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@BagID", strBagID), new SqlParameter("@StatusID", gStatusID) });

            return GetBagByBagID(scConnection, strBagID);
        }

        /// <summary>
        /// Stores the order detail's PickedQty and detaches the listed bags from any order detail,
        /// both in one batch sent through Query. The int result of Query is passed back.
        /// </summary>
        public static int UnPick(SqlConnection scConnection, OrderDetail odOrderDetail, List<Guid> lstBagIDs)
        {
            List<SqlParameter> lstParameters = new List<SqlParameter> { new SqlParameter("@OrderDetailID", odOrderDetail.OrderDetailID), new SqlParameter("@PickedQty", odOrderDetail.PickedQty) };
            List<string> lstBagParameterNames = new List<string>();

            if (lstBagIDs != null)
            {
                // One numbered parameter per Guid keeps the IN list parameterised. For two bags
                // the list reads @BagGuid0,@BagGuid1, and the two parameters carry the Guids.
                for (int i = 0; i < lstBagIDs.Count; i++)
                {
                    lstBagParameterNames.Add("@BagGuid" + i);
                    lstParameters.Add(new SqlParameter("@BagGuid" + i, lstBagIDs[i]));
                }
            }

            // With a null or empty list the clause becomes IN (NULL), which matches no row, so
            // only the PickedQty update takes effect. An empty IN () would be a SQL syntax error.
            string strSQLQuery = "UPDATE OrderDetail SET [PickedQty] = @PickedQty WHERE [OrderDetailID] = @OrderDetailID; "
                                + "UPDATE [Bag] SET [OrderDetailID] = NULL WHERE [BagGuid] IN (" + (lstBagParameterNames.Count > 0 ? String.Join(",", lstBagParameterNames) : "NULL") + ");";

            return Query(scConnection, strSQLQuery, lstParameters.ToArray());
        }

        /// <summary>
        /// Returns every bag attached to the order detail. With no rows it returns an empty list,
        /// never null.
        /// </summary>
        public static List<Bag> GetScannedBags(SqlConnection scConnection, Guid gOrderDetailID)
        {
            DataTable dt = new DataTable();
            List<Bag> lstBags = new List<Bag>();

            // Only the Bag table's own columns are selected, unlike the single-bag lookups, so
            // joined values such as ProductDescription and SampleCode are not in these rows.
            string strSQLQuery = "SELECT * FROM [Bag] b WHERE b.[OrderDetailID] = @OrderDetailID;";

            dt = GetDataTable(scConnection, strSQLQuery, new SqlParameter[] { new SqlParameter("@OrderDetailID", gOrderDetailID) });

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dtr in dt.Rows)
                {
                    lstBags.Add(FromDataRow(dtr));
                }
            }

            return lstBags;
        }
        #endregion

        #region Conversion Functions

        /// <summary>
        /// Builds a Bag from one result row. Each own column is read only when CheckColumn accepts
        /// it, so the same converter serves both the joined lookups and the Bag-only SELECT in
        /// GetScannedBags.
        /// </summary>
        public static Bag FromDataRow(DataRow drRow)
        {
            Bag bBag = new Bag();

            if (CheckColumn(drRow, "BagGuid")) { bBag.BagGuid = Guid.Parse(drRow["BagGuid"].ToString()); }
            if (CheckColumn(drRow, "BagID")) { bBag.BagID = drRow["BagID"].ToString(); }
            if (CheckColumn(drRow, "ProductCode")) { bBag.ProductCode = drRow["ProductCode"].ToString(); }
            if (CheckColumn(drRow, "ProductDescription")) { bBag.ProductDescription = drRow["ProductDescription"].ToString(); }
            // The weight passes through its string form, so Convert.ToDecimal parses it using the
            // current culture's number format.
            if (CheckColumn(drRow, "BagWeight")) { bBag.BagWeight = Convert.ToDecimal(drRow["BagWeight"].ToString()); }

            // All nested objects are built from this same row. Each converter picks out its own
            // columns, which is why the SELECT keeps their column names.
            bBag.Sample = Sample.FromDataRow(drRow);
            bBag.Location = Location.FromDataRow(drRow);
            bBag.LoadingDetail = LoadingDetail.FromDataRow(drRow);
            bBag.Truck = Truck.FromDataRow(drRow);
            bBag.OrderDetail = OrderDetail.FromDataRow(drRow);
            bBag.Status = Status.FromDataRow(drRow);

            return bBag;
        }

        /// <summary>
        /// Reader counterpart of FromDataRow, with the same column checks and nested calls. It
        /// reads the reader's current row, so the caller must have advanced it with Read first.
        /// </summary>
        public static Bag FromDataReader(SqlDataReader drRow)
        {
            Bag bBag = new Bag();

            if (CheckColumn(drRow, "BagGuid")) { bBag.BagGuid = Guid.Parse(drRow["BagGuid"].ToString()); }
            if (CheckColumn(drRow, "BagID")) { bBag.BagID = drRow["BagID"].ToString(); }
            if (CheckColumn(drRow, "ProductCode")) { bBag.ProductCode = drRow["ProductCode"].ToString(); }
            if (CheckColumn(drRow, "ProductDescription")) { bBag.ProductDescription = drRow["ProductDescription"].ToString(); }
            if (CheckColumn(drRow, "BagWeight")) { bBag.BagWeight = Convert.ToDecimal(drRow["BagWeight"].ToString()); }

            bBag.Sample = Sample.FromDataReader(drRow);
            bBag.Location = Location.FromDataReader(drRow);
            bBag.LoadingDetail = LoadingDetail.FromDataReader(drRow);
            bBag.Truck = Truck.FromDataReader(drRow);
            bBag.OrderDetail = OrderDetail.FromDataReader(drRow);
            bBag.Status = Status.FromDataReader(drRow);

            return bBag;
        }
        #endregion
    }
}
