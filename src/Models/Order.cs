using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// Order Class: a customer order, its totals and its status.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Order : General
    {
        public Guid OrderGuid { get; set; }
        /// <summary>
        /// Gets or sets the order number.
        /// </summary>
        public string OrderID { get; set; }
        public DateTime OrderDeliveryDate { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal DispatchedQty { get; set; }
        public decimal DispatchedWeight { get; set; }
        public Status Status { get; set; }

        /// <summary>
        /// Gets the orders delivered in the date range, with their status.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="dtStartDate">The first delivery date.</param>
        /// <param name="dtEndDate">The last delivery day, up to its last moment.</param>
        public static List<Order> GetOrders(SqlConnection scConnection, DateTime dtStartDate, DateTime dtEndDate)
        {
            List<Order> lstOrders = new List<Order>();

            string strQuery = @"SELECT o.OrderGuid, o.OrderID, o.OrderDeliveryDate, o.OrderedQty, o.DispatchedQty, o.DispatchedWeight, st.StatusID, st.StatusDescription
FROM [Order] o
LEFT JOIN [Status] st ON st.StatusID = o.StatusID
WHERE o.OrderDeliveryDate BETWEEN @StartDate AND @EndDate;";

            DataTable dtOrders = GetDataTable(scConnection, strQuery,
                new SqlParameter("@StartDate", SqlDbType.DateTime) { Value = dtStartDate },
                new SqlParameter("@EndDate", SqlDbType.DateTime) { Value = dtEndDate.Date.AddDays(1).AddMilliseconds(-3) });

            foreach (DataRow drRow in dtOrders.Rows)
            {
                lstOrders.Add(FromDataRow(drRow));
            }

            return lstOrders;
        }

        /// <summary>
        /// Sets the order's status.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gOrderGuid">The order.</param>
        /// <param name="gStatusID">The status.</param>
        public static int SetStatus(SqlConnection scConnection, Guid gOrderGuid, Guid gStatusID)
        {
            return Query(scConnection, "UPDATE [Order] SET [StatusID] = @StatusID WHERE [OrderGuid] = @OrderGuid;",
                new SqlParameter("@StatusID", gStatusID), new SqlParameter("@OrderGuid", gOrderGuid));
        }

        /// <summary>
        /// Creates the Order object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Order FromDataRow(DataRow drRow)
        {
            Order oOrder = new Order();

            if (CheckColumn(drRow, "OrderGuid")) { oOrder.OrderGuid = Guid.Parse(drRow["OrderGuid"].ToString()); }
            if (CheckColumn(drRow, "OrderID")) { oOrder.OrderID = drRow["OrderID"].ToString(); }
            if (CheckColumn(drRow, "OrderDeliveryDate")) { oOrder.OrderDeliveryDate = Convert.ToDateTime(drRow["OrderDeliveryDate"].ToString()); }
            if (CheckColumn(drRow, "OrderedQty")) { oOrder.OrderedQty = Convert.ToDecimal(drRow["OrderedQty"].ToString()); }
            if (CheckColumn(drRow, "DispatchedQty")) { oOrder.DispatchedQty = Convert.ToDecimal(drRow["DispatchedQty"].ToString()); }
            if (CheckColumn(drRow, "DispatchedWeight")) { oOrder.DispatchedWeight = Convert.ToDecimal(drRow["DispatchedWeight"].ToString()); }

            oOrder.Status = Status.FromDataRow(drRow);

            return oOrder;
        }

        /// <summary>
        /// Creates the Order object from the given data reader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static Order FromDataReader(SqlDataReader drRow)
        {
            Order oOrder = new Order();

            if (CheckColumn(drRow, "OrderGuid")) { oOrder.OrderGuid = Guid.Parse(drRow["OrderGuid"].ToString()); }
            if (CheckColumn(drRow, "OrderID")) { oOrder.OrderID = drRow["OrderID"].ToString(); }
            if (CheckColumn(drRow, "OrderDeliveryDate")) { oOrder.OrderDeliveryDate = Convert.ToDateTime(drRow["OrderDeliveryDate"].ToString()); }
            if (CheckColumn(drRow, "OrderedQty")) { oOrder.OrderedQty = Convert.ToDecimal(drRow["OrderedQty"].ToString()); }
            if (CheckColumn(drRow, "DispatchedQty")) { oOrder.DispatchedQty = Convert.ToDecimal(drRow["DispatchedQty"].ToString()); }
            if (CheckColumn(drRow, "DispatchedWeight")) { oOrder.DispatchedWeight = Convert.ToDecimal(drRow["DispatchedWeight"].ToString()); }

            oOrder.Status = Status.FromDataReader(drRow);

            return oOrder;
        }
    }
}
