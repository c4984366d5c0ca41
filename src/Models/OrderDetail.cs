using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// OrderDetail Class: one product line of an order and how many bags are picked for it.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class OrderDetail : General
    {
        public Guid OrderDetailID { get; set; }
        public Order Order { get; set; }
        public Product Product { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal PickedQty { get; set; }

        /// <summary>
        /// Gets the lines of the order, with the order number and the product.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gOrderGuid">The order.</param>
        public static List<OrderDetail> GetOrderDetails(SqlConnection scConnection, Guid gOrderGuid)
        {
            List<OrderDetail> lstOrderDetails = new List<OrderDetail>();

            string strQuery = @"SELECT od.OrderDetailID, od.OrderedQty, od.PickedQty, o.OrderGuid, o.OrderID, p.ProductGuid, od.ProductCode, p.ProductDescription, p.ProductActive
FROM [OrderDetail] od
INNER JOIN [Order] o ON o.OrderGuid = od.OrderID
LEFT JOIN [Product] p ON p.ProductCode = od.ProductCode
WHERE od.OrderID = @OrderGuid;";

            foreach (DataRow drRow in GetDataTable(scConnection, strQuery, new SqlParameter("@OrderGuid", gOrderGuid)).Rows)
            {
                lstOrderDetails.Add(FromDataRow(drRow));
            }

            return lstOrderDetails;
        }

        /// <summary>
        /// Returns whether the bag is already picked onto the line.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strBagID">The bag.</param>
        /// <param name="gOrderDetailID">The order line.</param>
        public static bool CheckBagScanned(SqlConnection scConnection, string strBagID, Guid gOrderDetailID)
        {
            return GetDataTable(scConnection, "SELECT [BagGuid] FROM [Bag] WHERE [BagID] = @BagID AND [OrderDetailID] = @OrderDetailID;",
                new SqlParameter("@BagID", strBagID), new SqlParameter("@OrderDetailID", gOrderDetailID)).Rows.Count > 0;
        }

        /// <summary>
        /// Puts the bag on the line and stores the line's picked count; returns the rows affected.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="strBagID">The bag.</param>
        /// <param name="gOrderDetailID">The order line.</param>
        /// <param name="decPickedQty">The line's picked count.</param>
        public static int Pick(SqlConnection scConnection, string strBagID, Guid gOrderDetailID, decimal decPickedQty)
        {
            return Query(scConnection, "UPDATE [Bag] SET [OrderDetailID] = @OrderDetailID WHERE [BagID] = @BagID; "
                                     + "UPDATE [OrderDetail] SET [PickedQty] = @PickedQty WHERE [OrderDetailID] = @OrderDetailID;",
                new SqlParameter("@BagID", strBagID), new SqlParameter("@OrderDetailID", gOrderDetailID), new SqlParameter("@PickedQty", decPickedQty));
        }

        /// <summary>
        /// Takes every bag off the line and zeroes its picked count; returns the rows affected.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="gOrderDetailID">The order line.</param>
        public static int ClearPick(SqlConnection scConnection, Guid gOrderDetailID)
        {
            return Query(scConnection, "UPDATE [Bag] SET [OrderDetailID] = NULL WHERE [OrderDetailID] = @OrderDetailID; "
                                     + "UPDATE [OrderDetail] SET [PickedQty] = 0 WHERE [OrderDetailID] = @OrderDetailID;",
                new SqlParameter("@OrderDetailID", gOrderDetailID));
        }

        /// <summary>
        /// Creates the OrderDetail object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static OrderDetail FromDataRow(DataRow drRow)
        {
            OrderDetail odOrderDetail = new OrderDetail();

            if (CheckColumn(drRow, "OrderDetailID")) { odOrderDetail.OrderDetailID = Guid.Parse(drRow["OrderDetailID"].ToString()); }
            if (CheckColumn(drRow, "OrderedQty")) { odOrderDetail.OrderedQty = Convert.ToDecimal(drRow["OrderedQty"].ToString()); }
            if (CheckColumn(drRow, "PickedQty")) { odOrderDetail.PickedQty = Convert.ToDecimal(drRow["PickedQty"].ToString()); }

            odOrderDetail.Order = Order.FromDataRow(drRow);
            odOrderDetail.Product = Product.FromDataRow(drRow);

            return odOrderDetail;
        }

        /// <summary>
        /// Creates the OrderDetail object from the given data reader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static OrderDetail FromDataReader(SqlDataReader drRow)
        {
            OrderDetail odOrderDetail = new OrderDetail();

            if (CheckColumn(drRow, "OrderDetailID")) { odOrderDetail.OrderDetailID = Guid.Parse(drRow["OrderDetailID"].ToString()); }
            if (CheckColumn(drRow, "OrderedQty")) { odOrderDetail.OrderedQty = Convert.ToDecimal(drRow["OrderedQty"].ToString()); }
            if (CheckColumn(drRow, "PickedQty")) { odOrderDetail.PickedQty = Convert.ToDecimal(drRow["PickedQty"].ToString()); }

            odOrderDetail.Order = Order.FromDataReader(drRow);
            odOrderDetail.Product = Product.FromDataReader(drRow);

            return odOrderDetail;
        }
    }
}
