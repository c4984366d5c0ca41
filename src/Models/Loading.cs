/*
 * Maps Loading rows from SQL Server onto Loading objects and runs the queries that list, find, add
 * and change them. The three reading methods share one SELECT shape. It joins Loading to its
 * Employee and, when one matches, its Order, and each resulting row goes to FromDataRow.
 * FromDataRow also asks Employee and Order to build themselves from that same row. Insert instead
 * reads its OUTPUT row through FromDataReader, which repeats FromDataRow's mapping for a
 * SqlDataReader. Insert runs its command directly on the caller's connection, so that connection
 * must already be open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ALTALIX.Models
{
    /// <summary>
    /// Inherits General, whose CheckColumn, GetDataTable and Query helpers the methods below call.
    /// </summary>
    public class Loading : General
    {
        public Guid LoadingGuid { get; set; }
        public long LoadingID {get; set; }
        public DateTime LoadingDate { get; set; }
        public string LoadingNote { get; set; }
        public decimal LoadingNetWeight { get; set; }
        public decimal LoadingTareWeight { get; set; }
        public DateTime LoadDeliveredDate { get; set; }
        public Employee Employee { get; set; }
        public Order Order { get; set; }
        public decimal TotalQty { get; set; }

        /// <summary>
        /// Each field is set only when CheckColumn(drRow, name) returns true, so a missing column
        /// leaves that field at its default (Guid.Empty, 0, DateTime.MinValue or null). Values pass
        /// through ToString before conversion. A DBNull that reaches a Convert call therefore
        /// becomes an empty string and throws FormatException, while for LoadingNote it simply
        /// becomes an empty string.
        /// </summary>
        public static Loading FromDataRow(DataRow drRow)
        {
            Loading eItem = new Loading();

            if (CheckColumn(drRow, "LoadingGuid"))
            {
                eItem.LoadingGuid = Guid.Parse(drRow["LoadingGuid"].ToString());
            }

            if (CheckColumn(drRow, "LoadingID"))
            {
                eItem.LoadingID = Convert.ToInt64(drRow["LoadingID"].ToString());
            }

            if (CheckColumn(drRow, "LoadingDate"))
            {
                eItem.LoadingDate = Convert.ToDateTime(drRow["LoadingDate"].ToString());
            }

            if (CheckColumn(drRow, "LoadingNote"))
            {
                eItem.LoadingNote = drRow["LoadingNote"].ToString();
            }

            if (CheckColumn(drRow, "LoadingNetWeight"))
            {
                eItem.LoadingNetWeight = Convert.ToDecimal(drRow["LoadingNetWeight"].ToString());
            }

            if (CheckColumn(drRow, "LoadingTareWeight"))
            {
                eItem.LoadingTareWeight = Convert.ToDecimal(drRow["LoadingTareWeight"].ToString());
            }

            if (CheckColumn(drRow, "LoadDeliveredDate"))
            {
                eItem.LoadDeliveredDate = Convert.ToDateTime(drRow["LoadDeliveredDate"].ToString());
            }

            // Employee and Order are built from the same row, so their fields come from the joined
            // e. and o. columns of the queries below.
            eItem.Employee = Employee.FromDataRow(drRow);

            eItem.Order = Order.FromDataRow(drRow);

            return eItem;
        }

        /// <summary>
        /// Same mapping as FromDataRow, taken from the reader's current record, so the caller must
        /// already have called Read, as Insert does.
        /// </summary>
        public static Loading FromDataReader(SqlDataReader drRow)
        {
            Loading eItem = new Loading();

            if (CheckColumn(drRow, "LoadingGuid"))
            {
                eItem.LoadingGuid = Guid.Parse(drRow["LoadingGuid"].ToString());
            }

            if (CheckColumn(drRow, "LoadingID"))
            {
                eItem.LoadingID = Convert.ToInt64(drRow["LoadingID"].ToString());
            }

            if (CheckColumn(drRow, "LoadingDate"))
            {
                eItem.LoadingDate = Convert.ToDateTime(drRow["LoadingDate"].ToString());
            }

            if (CheckColumn(drRow, "LoadingNote"))
            {
                eItem.LoadingNote = drRow["LoadingNote"].ToString();
            }

            if (CheckColumn(drRow, "LoadingNetWeight"))
            {
                eItem.LoadingNetWeight = Convert.ToDecimal(drRow["LoadingNetWeight"].ToString());
            }

            if (CheckColumn(drRow, "LoadingTareWeight"))
            {
                eItem.LoadingTareWeight = Convert.ToDecimal(drRow["LoadingTareWeight"].ToString());
            }

            if (CheckColumn(drRow, "LoadDeliveredDate"))
            {
                eItem.LoadDeliveredDate = Convert.ToDateTime(drRow["LoadDeliveredDate"].ToString());
            }

            eItem.Employee = Employee.FromDataReader(drRow);

            eItem.Order = Order.FromDataReader(drRow);

            return eItem;
        }

        /// <summary>
        /// Returns the loadings whose LoadingDate falls anywhere in the whole days from dtStartDate
        /// to dtEndDate, ignoring the time parts of both arguments. When nothing matches, the list
        /// comes back empty rather than null.
        /// </summary>
        public static List<Loading> GetLoadings(SqlConnection scConnection, DateTime dtStartDate, DateTime dtEndDate)
        {
            DataTable dtLoad = new DataTable();
            List<Loading> lstItems = new List<Loading>();

            // The inner join on Employee leaves out any loading without a matching Employee row.
            // The left join on Order keeps loadings with no matching order, giving null o.
            // columns. The left join on LoadingDetail yields one row per detail row.
            string strQuery = @"SELECT l.LoadingGuid, l.LoadingID, l.LoadingDate, l.LoadingNote, l.LoadingNetWeight, l.LoadingTareWeight, l.LoadDeliveredDate, 
        e.EmployeeID, e.EmployeeFirstName, e.EmployeeLastName, e.EmployeeUserCode,
        o.OrderID, o.OrderedQty, o.DispatchedQty, o.DispatchedWeight
FROM [Loading] l
INNER JOIN [Employee] e ON e.[EmployeeID] = l.[EmployeeID]
LEFT JOIN [LoadingDetail] ld ON ld.[LoadingID] = l.[LoadingGuid]
LEFT JOIN [Order] o ON o.[OrderGuid] = l.[OrderID]
WHERE l.[LoadingDate] BETWEEN @StartDate AND @EndDate;";

            // The start bound is midnight of the first day, so a start argument of 14:30 still
            // includes that morning's loadings.
            dtLoad = General.GetDataTable(scConnection, strQuery,
                new SqlParameter[] {
                    new SqlParameter { ParameterName = "@StartDate", Value = dtStartDate.Date },
                    // The last moment of the end day that SQL datetime holds, so loads made later that day count.
                    new SqlParameter { ParameterName = "@EndDate", Value = dtEndDate.Date.AddDays(1).AddMilliseconds(-3) }
                });

            if (dtLoad.Rows.Count > 0)
            {
                foreach (DataRow drRow in dtLoad.Rows)
                {
                    lstItems.Add(Loading.FromDataRow(drRow));
                }
            }

            return lstItems;
        }

        /// <summary>
        /// Returns the most recent loading, by LoadingDate, whose OrderID equals gOrderID, or null
        /// when there is none. As the join shows, l.OrderID holds the order's OrderGuid.
        /// </summary>
        public static Loading GetLoadingByOrder(SqlConnection scConnection, Guid gOrderID)
        {
            DataTable dtLoad = new DataTable();
            Loading eItem = null;

            string strQuery = @"SELECT TOP(1) l.LoadingGuid, l.LoadingID, l.LoadingDate, l.LoadingNote, l.LoadingNetWeight, l.LoadingTareWeight, l.LoadDeliveredDate, 
          e.EmployeeID, e.EmployeeFirstName, e.EmployeeLastName, e.EmployeeUserCode,
          o.OrderID, o.OrderedQty, o.DispatchedQty, o.DispatchedWeight
FROM [Loading] l
INNER JOIN [Employee] e ON e.[EmployeeID] = l.[EmployeeID]
LEFT JOIN [LoadingDetail] ld ON ld.[LoadingID] = l.[LoadingGuid]
LEFT JOIN [Order] o ON o.[OrderGuid] = l.[OrderID]
WHERE l.[OrderID] = @OrderID 
ORDER BY l.LoadingDate DESC;";

            dtLoad = General.GetDataTable(scConnection, strQuery,
                new SqlParameter[] {
                    new SqlParameter { ParameterName = "@OrderID", Value = gOrderID }
                });

            // Only the first row is used; TOP(1) has already dropped any repeats the LoadingDetail
            // join would add.
            if (dtLoad.Rows.Count > 0)
            {
                eItem = Loading.FromDataRow(dtLoad.Rows[0]);
            }

            return eItem;
        }

        /// <summary>
        /// Returns the loading whose LoadingGuid is gLoadingID, or null if there is no such row.
        /// </summary>
        public static Loading GetLoading(SqlConnection scConnection, Guid gLoadingID)
        {
            DataTable dtLoad = new DataTable();
            Loading eItem = null;

            string strQuery = @"SELECT TOP(1) l.LoadingGuid, l.LoadingID, l.LoadingDate, l.LoadingNote, l.LoadingNetWeight, l.LoadingTareWeight, l.LoadDeliveredDate, 
          e.EmployeeID, e.EmployeeFirstName, e.EmployeeLastName, e.EmployeeUserCode,
          o.OrderID, o.OrderedQty, o.DispatchedQty, o.DispatchedWeight
FROM [Loading] l
INNER JOIN [Employee] e ON e.[EmployeeID] = l.[EmployeeID]
LEFT JOIN [LoadingDetail] ld ON ld.[LoadingID] = l.[LoadingGuid]
LEFT JOIN [Order] o ON o.[OrderGuid] = l.[OrderID]
WHERE l.LoadingGuid = @LoadingID 
ORDER BY l.LoadingDate DESC;";

            dtLoad = General.GetDataTable(scConnection, strQuery,
                new SqlParameter[] {
                    new SqlParameter { ParameterName = "@LoadingID", Value = gLoadingID }
                });

            if (dtLoad.Rows.Count > 0)
            {
                eItem = Loading.FromDataRow(dtLoad.Rows[0]);
            }

            return eItem;
        }

        /// <summary>
        /// Adds a loading with the next LoadingID and returns it as the database stored it, read
        /// back through OUTPUT. Returns null if no row comes back.
        /// </summary>
        public static Loading Insert(SqlConnection scConnection, DateTime dtDate, string strNote, decimal decWeight, decimal decTare, DateTime dtDeliveredDate, Guid gEmployeeID, Guid gOrderID)
        {
            Loading eItem = null;

            // The new LoadingID is one more than the current highest, so 41 becomes 42. On an
            // empty table the SELECT assigns nothing and the first loading keeps the declared 0.
            using (SqlCommand command = new SqlCommand(@"DECLARE @LoadingID AS bigint = 0; 
SELECT TOP(1) @LoadingID = [LoadingID] + 1 FROM [Loading] ORDER BY [LoadingID] DESC; 

INSERT INTO [Loading] ([LoadingID],[LoadingDate],[LoadingNote],[LoadingNetWeight],[LoadingTareWeight],[LoadDeliveredDate],[EmployeeID],[OrderID])
OUTPUT Inserted.LoadingGuid,Inserted.LoadingID,Inserted.LoadingDate,Inserted.LoadingNote,Inserted.LoadingNetWeight,
        Inserted.LoadingTareWeight,Inserted.LoadDeliveredDate,Inserted.EmployeeID,Inserted.OrderID
VALUES (@LoadingID,@LoadingDate,@LoadingNote, @LoadingNetWeight, @LoadingTareWeight,@LoadDeliveredDate,@EmployeeID,@OrderID);", scConnection))
            {
                command.Parameters.Add("@LoadingDate", SqlDbType.DateTime).Value = dtDate;
                // A null note is sent as DBNull and stored as SQL NULL; other values are sent as
                // given.
                command.Parameters.Add("@LoadingNote", SqlDbType.NVarChar).Value = (object)strNote ?? DBNull.Value;
                command.Parameters.Add("@LoadingNetWeight", SqlDbType.Decimal).Value = decWeight;
                command.Parameters.Add("@LoadingTareWeight", SqlDbType.Decimal).Value = decTare;
                command.Parameters.Add("@LoadDeliveredDate", SqlDbType.DateTime).Value = dtDeliveredDate;
                command.Parameters.Add("@EmployeeID", SqlDbType.UniqueIdentifier).Value = gEmployeeID;
                command.Parameters.Add("@OrderID", SqlDbType.UniqueIdentifier).Value = gOrderID;

                using (SqlDataReader dr = command.ExecuteReader())
                {
                    if (dr.HasRows == true)
                    {
                        if (dr.Read())
                        {
                            // The OUTPUT row holds only Loading columns plus EmployeeID and
                            // OrderID, without the employee names or order quantities that the
                            // SELECTs return.
                            eItem = Loading.FromDataReader(dr);
                        }
                    }
                }
            }

            return eItem;
        }

        /// <summary>
        /// Rewrites the note, both weights and the delivered date of the loading with guid
        /// gLoadingID, and returns whatever General.Query returns. LoadingID, LoadingDate, the
        /// employee and the order keep their stored values. A null note is stored as SQL NULL.
        /// </summary>
        public static int Update(SqlConnection scConnection, Guid gLoadingID, string strNote, decimal decWeight, decimal decTare, DateTime dtDeliveredDate)
        {
            return General.Query(scConnection, @"UPDATE [Loading] SET [LoadingNote] = @LoadingNote, 
 [LoadingNetWeight] = @LoadingNetWeight, [LoadingTareWeight] = @LoadingTareWeight, [LoadDeliveredDate] = @LoadDeliveredDate
WHERE [LoadingGuid] = @LoadingGuid;",
                new SqlParameter[] {
                    new SqlParameter { ParameterName = "@LoadingNote", Value = (object)strNote ?? DBNull.Value },
                    new SqlParameter { ParameterName = "@LoadingNetWeight", Value = decWeight },
                    new SqlParameter { ParameterName = "@LoadingTareWeight", Value = decTare },
                    new SqlParameter { ParameterName = "@LoadDeliveredDate", Value = dtDeliveredDate },
                    new SqlParameter { ParameterName = "@LoadingGuid", Value = gLoadingID }
                });
        }

    }
}
