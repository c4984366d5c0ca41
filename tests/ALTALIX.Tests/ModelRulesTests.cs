/*
 * Checks three model rules that run without a server: General.CheckColumn on an in-memory
 * DataTable row, the aisle and row lists Location builds from a list of locations, and the way
 * DebugLog prunes old entries in a throwaway SQLite file. Each test builds its own input, so the
 * tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using ALTALIX.Models;
using SQLite;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Rules of the models that need no server.</summary>
    public class ModelRulesTests
    {
        [Fact]
        public void CheckColumnAnswersOnlyForAPresentValue()
        {
            DataTable dtTable = new DataTable();
            dtTable.Columns.Add("TruckID", typeof(Guid));
            dtTable.Columns.Add("BagID", typeof(string));
            // TruckID holds DBNull and BagID holds a string, so the three asserts below cover a
            // null value, a column the table lacks, and a present value.
            DataRow drRow = dtTable.Rows.Add(DBNull.Value, "B1");

            Assert.False(General.CheckColumn(drRow, "TruckID"));
            Assert.False(General.CheckColumn(drRow, "Missing"));
            Assert.True(General.CheckColumn(drRow, "BagID"));
        }

        [Fact]
        public void AislesAndRowsAreDistinctAndOrdered()
        {
            // The aisles come in as B, A, B, B and must come out as A, B. B's rows are 3, 1, 3 and
            // must come out as 1, 3, so both calls drop repeats and sort.
            List<Location> lstLocations = new List<Location>
            {
                new Location { AisleNumber = "B", RowNumber = 3 },
                new Location { AisleNumber = "A", RowNumber = 2 },
                new Location { AisleNumber = "B", RowNumber = 1 },
                new Location { AisleNumber = "B", RowNumber = 3 },
            };

            Assert.Equal(new[] { "A", "B" }, Location.GetAisles(lstLocations));
            Assert.Equal(new[] { 1, 3 }, Location.GetRows(lstLocations, "B"));
        }

        [Fact]
        public async Task DeletePastLogsKeepsTodaysLogs()
        {
            // A new file name on each run keeps logs from earlier runs out of the count that
            // Assert.Single checks.
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            SQLiteAsyncConnection sacConnection = new SQLiteAsyncConnection(strPath);
            try
            {
                await DebugLog.Log(sacConnection, new InvalidOperationException("today"));
                // This log is inserted directly so that its timestamp can be set to yesterday,
                // which puts it among the logs DeletePastLogs must remove.
                await sacConnection.InsertAsync(new DebugLog { Timestamp = DateTime.Today.AddDays(-1), ExceptionMessage = "yesterday" });

                await DebugLog.DeletePastLogs(sacConnection);

                DebugLog dlLog = Assert.Single(await DebugLog.GetDebugLogs(sacConnection));
                // The message joins the exception's type name and its text with ": ".
                Assert.Equal("InvalidOperationException: today", dlLog.Message());
            }
            finally
            {
                // The connection is closed before File.Delete so that the file is no longer held
                // open when it is removed.
                await sacConnection.CloseAsync();
                File.Delete(strPath);
            }
        }
    }
}
