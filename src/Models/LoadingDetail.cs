using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// LoadingDetail Class: one product of a loading, its ordered and loaded bag counts.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class LoadingDetail : General
    {
        public Guid LoadingDetailID { get; set; }
        public Product Product { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal LoadedQty { get; set; }

        /// <summary>
        /// Adds a line for the product to the loading, with the quantity the order's line asks for.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gLoadingGuid">The loading.</param>
        /// <param name="gOrderGuid">The loading's order.</param>
        /// <param name="strProductCode">The product.</param>
        public static LoadingDetail Insert(SqlConnection scConnection, Guid gLoadingGuid, Guid gOrderGuid, string strProductCode)
        {
            string strQuery = @"INSERT INTO [LoadingDetail] ([LoadingID],[ProductCode],[OrderedQty],[LoadedQty])
OUTPUT Inserted.LoadingDetailID, Inserted.ProductCode, Inserted.OrderedQty, Inserted.LoadedQty
VALUES (@LoadingID, @ProductCode, (SELECT TOP(1) [OrderedQty] FROM [OrderDetail] WHERE [OrderID] = @OrderID AND [ProductCode] = @ProductCode), 0);";

            DataTable dtLine = GetDataTable(scConnection, strQuery,
                new SqlParameter("@LoadingID", gLoadingGuid), new SqlParameter("@OrderID", gOrderGuid), new SqlParameter("@ProductCode", strProductCode));

            return dtLine.Rows.Count > 0 ? FromDataRow(dtLine.Rows[0]) : null;
        }

        /// <summary>
        /// Returns the lines of a loading.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gLoadingGuid">The loading.</param>
        public static List<LoadingDetail> GetLoadingDetails(SqlConnection scConnection, Guid gLoadingGuid)
        {
            List<LoadingDetail> lstLines = new List<LoadingDetail>();

            DataTable dtLines = GetDataTable(scConnection, "SELECT [LoadingDetailID], [ProductCode], [OrderedQty], [LoadedQty] FROM [LoadingDetail] WHERE [LoadingID] = @LoadingID;",
                new SqlParameter("@LoadingID", gLoadingGuid));

            foreach (DataRow drRow in dtLines.Rows)
            {
                lstLines.Add(FromDataRow(drRow));
            }

            return lstLines;
        }

        /// <summary>
        /// Counts one more bag loaded on the line and returns the stored line.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gLoadingDetailID">The line.</param>
        public static LoadingDetail IncrementQty(SqlConnection scConnection, Guid gLoadingDetailID)
        {
            string strQuery = "UPDATE [LoadingDetail] SET [LoadedQty] = [LoadedQty] + 1 WHERE [LoadingDetailID] = @LoadingDetailID; "
                            + "SELECT [LoadingDetailID], [ProductCode], [OrderedQty], [LoadedQty] FROM [LoadingDetail] WHERE [LoadingDetailID] = @LoadingDetailID;";

            DataTable dtLine = GetDataTable(scConnection, strQuery, new SqlParameter("@LoadingDetailID", gLoadingDetailID));

            return dtLine.Rows.Count > 0 ? FromDataRow(dtLine.Rows[0]) : null;
        }

        /// <summary>
        /// Creates the LoadingDetail object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static LoadingDetail FromDataRow(DataRow drRow)
        {
            LoadingDetail ldLine = new LoadingDetail();

            if (CheckColumn(drRow, "LoadingDetailID")) { ldLine.LoadingDetailID = Guid.Parse(drRow["LoadingDetailID"].ToString()); }
            if (CheckColumn(drRow, "OrderedQty")) { ldLine.OrderedQty = Convert.ToDecimal(drRow["OrderedQty"].ToString()); }
            if (CheckColumn(drRow, "LoadedQty")) { ldLine.LoadedQty = Convert.ToDecimal(drRow["LoadedQty"].ToString()); }

            ldLine.Product = Product.FromDataRow(drRow);

            return ldLine;
        }

        /// <summary>
        /// Creates the LoadingDetail object from the given data reader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static LoadingDetail FromDataReader(SqlDataReader drRow)
        {
            LoadingDetail ldLine = new LoadingDetail();

            if (CheckColumn(drRow, "LoadingDetailID")) { ldLine.LoadingDetailID = Guid.Parse(drRow["LoadingDetailID"].ToString()); }
            if (CheckColumn(drRow, "OrderedQty")) { ldLine.OrderedQty = Convert.ToDecimal(drRow["OrderedQty"].ToString()); }
            if (CheckColumn(drRow, "LoadedQty")) { ldLine.LoadedQty = Convert.ToDecimal(drRow["LoadedQty"].ToString()); }

            ldLine.Product = Product.FromDataReader(drRow);

            return ldLine;
        }
    }
}
