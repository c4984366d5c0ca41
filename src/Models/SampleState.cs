/*
 * Keeps a local SQLite copy of the sample state list taken from SQL Server and maps state rows
 * onto SampleState objects. Load fetches every state remotely, clears the local table, rebuilds
 * the list while reporting through the caller's delegates, and then bulk-inserts it. Each local
 * helper calls CreateTableAsync first, so any of them can be the first to touch the local
 * database. Sample uses the two factories to fill its nested state.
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
    public class SampleState : General
    {
        public Guid     SampleStateID           { get; set; }
        public String   SampleStateDescription  { get; set; }

        //load all sample states into local database
        public async static Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            await sacConnection.CreateTableAsync<SampleState>();

            List<SampleState> lstSampleStates = new List<SampleState>();
            try
            {
                DataTable dtSampleStates = GetSampleStatesTable(scConnection);

                int intTotalRecords = dtSampleStates.Rows.Count;

                // The local table is cleared only after the remote query returned; if that query
                // throws, the old local rows stay and an empty list is inserted.
                await RemoveAll(sacConnection);
                for (int i = 0; i < intTotalRecords; i++)
                {
                    DataRow drSampleState = dtSampleStates.Rows[i];
                    lstSampleStates.Add(FromDataRow(drSampleState));
                    // Progress is a 1-based count: with 4 states the calls report 1 of 4 through 4
                    // of 4.
                    upbProgress(i + 1, intTotalRecords, "SampleState");
                }
            }
            catch (Exception e)
            {
                // The failure goes to eError with the table name instead of being thrown; if it
                // happens mid-loop, the rows already built are still inserted.
                eError("SampleState", e);
            }
            finally
            {
                // urResult runs in every case, and before the local insert below has happened.
                urResult("SampleState");
            }

            return await InsertAll(sacConnection, lstSampleStates);
        }

        //create datatable for sample states
        public static DataTable GetSampleStatesTable(SqlConnection scConnection)
        {
            DataTable dtSampleStates = new DataTable("SampleState");
            
            String strSQL = "SELECT SampleStateID, SampleStateDescription FROM [SampleState];";
            using (SqlCommand sqcCommand = new SqlCommand(strSQL, scConnection))
            {
                using (SqlDataAdapter sdaAdapter = new SqlDataAdapter(sqcCommand))
                {
                    // Fill opens a closed connection and closes it again afterwards, and leaves an
                    // already open one open.
                    sdaAdapter.Fill(dtSampleStates);
                }
            }

            return dtSampleStates;
        }

        //convert data row to object
        public static SampleState FromDataRow(DataRow drRow)
        {
            SampleState sSampleState = new SampleState();

            if (CheckColumn(drRow, "SampleStateID"))
            {
                // A DBNull ID becomes an empty string, which Guid.Parse rejects with
                // FormatException.
                sSampleState.SampleStateID = Guid.Parse(drRow["SampleStateID"].ToString());
            }

            if (CheckColumn(drRow, "SampleStateDescription"))
            {
                sSampleState.SampleStateDescription = drRow["SampleStateDescription"].ToString();
            }
            
            return sSampleState;
        }

        //convert data reader sample states to sample state object
        public static SampleState FromDataReader(SqlDataReader drRow)
        {
            // Reads only the current row of a reader the caller has already advanced.
            SampleState sSampleState = new SampleState();

            if (CheckColumn(drRow, "SampleStateID"))
            {
                sSampleState.SampleStateID = Guid.Parse(drRow["SampleStateID"].ToString());
            }

            if (CheckColumn(drRow, "SampleStateDescription"))
            {
                sSampleState.SampleStateDescription = drRow["SampleStateDescription"].ToString();
            }
            
            return sSampleState;
        }

        //get sample states from local database
        public async static Task<List<SampleState>> GetSampleState(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<SampleState>();
            return await sacConnection.Table<SampleState>().ToListAsync();
        }

        //get sample state from local database
        public async static Task<SampleState> GetSampleState(SQLiteAsyncConnection sacConnection, String strSampleState)
        {
            await sacConnection.CreateTableAsync<SampleState>();
            // Returns null when no local state has exactly this description.
            return await sacConnection.Table<SampleState>().FirstOrDefaultAsync(o => o.SampleStateDescription == strSampleState);
        }

        //insert sample state to local database
        public async static Task<int> Insert(SQLiteAsyncConnection sacConnection, SampleState ssSampleState)
        {
            await sacConnection.CreateTableAsync<SampleState>();
            // InsertOrReplace overwrites a row with the same primary key instead of failing on the
            // duplicate.
            return await sacConnection.InsertOrReplaceAsync(ssSampleState);
        }

        //insert all sample state to local database
        public async static Task<int> InsertAll(SQLiteAsyncConnection sacConnection, List<SampleState> lstSampleStates)
        {
            await sacConnection.CreateTableAsync<SampleState>();
            // The true argument runs every insert in one transaction, so a failure leaves none of
            // the list inserted.
            return await sacConnection.InsertAllAsync(lstSampleStates, true);
        }

        //remove sample state from local database
        public async static Task<int> Remove(SQLiteAsyncConnection sacConnection, SampleState ssSampleState)
        {
            await sacConnection.CreateTableAsync<SampleState>();
            return await sacConnection.DeleteAsync(ssSampleState);
        }

        //remove all sample states from local database
        public async static Task<int> RemoveAll(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<SampleState>();
            // Clears the whole table in one statement and returns the number of rows deleted.
            return await sacConnection.ExecuteAsync("DELETE FROM SampleState");
        }
    }
}
