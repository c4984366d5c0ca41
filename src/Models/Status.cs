/*
 * Mirrors the Status table from SQL Server into local SQLite storage and maps status rows onto
 * Status objects. Load keeps a fixed order: fetch every row remotely through General.GetDataTable,
 * clear the local table, rebuild the list with progress reports, then bulk-insert it. Each local
 * read, insert and delete makes sure the table exists first. Single lookups here go by StatusID,
 * not by description.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

using SQLite;

namespace ALTALIX.Models
{
    public class Status : General
    {
        public Guid     StatusID            { get; set; }
        public String   StatusDescription   { get; set; }

        //load all status into local database
        public async static Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            await sacConnection.CreateTableAsync<Status>();
            List<Status> lstStatus = new List<Status>();

            // SELECT * hands every column to FromDataRow, which picks out only StatusID and
            // StatusDescription.
            String strSQL = "SELECT * FROM [Status];";
            try
            {
                DataTable dtStatus = General.GetDataTable(scConnection, strSQL);

                int intTotalRecords = dtStatus.Rows.Count;

                // Runs only after the remote fetch returned, so a failed query leaves the old
                // local rows in place.
                await RemoveAll(sacConnection);
                for (int i = 0; i < intTotalRecords; i++)
                {
                    DataRow drStatus = dtStatus.Rows[i];
                    lstStatus.Add(FromDataRow(drStatus));
                    // Progress is 1-based: the first of 3 rows reports 1 of 3.
                    upbProgress(i + 1, intTotalRecords, "Status");
                }
            }
            catch (Exception e)
            {
                // Errors are reported rather than thrown, and the insert below still runs with
                // whatever rows were built.
                eError("Status", e);
            }
            finally
            {
                urResult("Status");
            }

            // This insert happens after urResult has already been called.
            return await InsertAll(sacConnection, lstStatus);
        }

        //get all status from local database
        public async static Task<List<Status>> GetStatus(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<Status>();
            return await sacConnection.Table<Status>().ToListAsync();
        }

        //get the specified status from local database
        public async static Task<Status> GetStatus(SQLiteAsyncConnection sacConnection, Guid gStatusID)
        {
            await sacConnection.CreateTableAsync<Status>();
            // Returns null when no local status has this ID.
            return await sacConnection.Table<Status>().FirstOrDefaultAsync(o => o.StatusID == gStatusID);
        }

        //insert status into local database
        public async static Task<int> Insert(SQLiteAsyncConnection sacConnection, Status sStatus)
        {
            await sacConnection.CreateTableAsync<Status>();
            return await sacConnection.InsertOrReplaceAsync(sStatus);
        }

        //insert all status into local database
        public async static Task<int> InsertAll(SQLiteAsyncConnection sacConnection, List<Status> lstStatus)
        {
            await sacConnection.CreateTableAsync<Status>();
            // The true argument wraps all inserts in one transaction, so they succeed or fail
            // together.
            return await sacConnection.InsertAllAsync(lstStatus, true);
        }

        //remove status from local database
        public async static Task<int> Remove(SQLiteAsyncConnection sacConnection, Status sStatus)
        {
            await sacConnection.CreateTableAsync<Status>();
            // DeleteAsync finds the row to remove by the object's primary key value.
            return await sacConnection.DeleteAsync(sStatus);
        }

        //remove all status from local database
        public async static Task<int> RemoveAll(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<Status>();
            return await sacConnection.ExecuteAsync("DELETE FROM Status");
        }

        //convert data row to Status object
        public static Status FromDataRow(DataRow drRow)
        {
            Status sStatus = new Status();

            if (CheckColumn(drRow, "StatusID"))
            {
                // A DBNull ID becomes an empty string and Guid.Parse throws FormatException.
                sStatus.StatusID = Guid.Parse(drRow["StatusID"].ToString());
            }

            if (CheckColumn(drRow, "StatusDescription"))
            {
                sStatus.StatusDescription = drRow["StatusDescription"].ToString();
            }

            return sStatus;
        }

        //convert data reader to status object
        public static Status FromDataReader(SqlDataReader sdrRow)
        {
            // Reads only the current row; the caller must have called Read first.
            Status sStatus = new Status();

            if (CheckColumn(sdrRow, "StatusID"))
            {
                sStatus.StatusID = Guid.Parse(sdrRow["StatusID"].ToString());
            }

            if (CheckColumn(sdrRow, "StatusDescription"))
            {
                sStatus.StatusDescription = sdrRow["StatusDescription"].ToString();
            }

            return sStatus;
        }
    }
}
