using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ALTALIX.Models
{
    /// <summary>
    /// DebugLog Class: an error a screen met, kept in the local database for the Logs page.
    /// </summary>
    public class DebugLog
    {
        [PrimaryKey, AutoIncrement]
        public int DebugLogID { get; set; }
        public DateTime Timestamp { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string StackTrace { get; set; }

        /// <summary>
        /// Returns the text shown when the log is tapped.
        /// </summary>
        public string Message()
        {
            return ExceptionType + ": " + ExceptionMessage;
        }

        /// <summary>
        /// Logs the exception in the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="ex">The exception.</param>
        public static async Task<int> Log(SQLiteAsyncConnection sacConnection, Exception ex)
        {
            await sacConnection.CreateTableAsync<DebugLog>();
            return await sacConnection.InsertAsync(new DebugLog { Timestamp = DateTime.Now, ExceptionType = ex.GetType().Name, ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
        }

        /// <summary>
        /// Gets the logs from the local database, newest first.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        public static async Task<List<DebugLog>> GetDebugLogs(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<DebugLog>();
            return await sacConnection.Table<DebugLog>().OrderByDescending(o => o.Timestamp).ToListAsync();
        }

        /// <summary>
        /// Removes the logs from before today from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        public static async Task<int> DeletePastLogs(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<DebugLog>();
            DateTime dtToday = DateTime.Today;
            return await sacConnection.Table<DebugLog>().DeleteAsync(o => o.Timestamp < dtToday);
        }
    }
}
