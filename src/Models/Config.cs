using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ALTALIX.Models
{
    /// <summary>
    /// Config Class: a named setting from the server, such as the main menu or the licensed company.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Config : General
    {
        public string ConfigName { get; set; }
        public string ConfigValue { get; set; }

        /// <summary>
        /// Loads the Configs from Server to device.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="upbProgress">The UpdateProgressBar event.</param>
        /// <param name="urResult">The UpdateResult event.</param>
        /// <param name="eError">The Error event.</param>
        public static async Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            await sacConnection.CreateTableAsync<Config>();
            List<Config> lstConfigs = new List<Config>();

            string strSQL = "SELECT ConfigName, ConfigValue FROM [Config];";
            try
            {
                DataTable dtConfigs = GetDataTable(scConnection, strSQL);

                int intTotalRecords = dtConfigs.Rows.Count;

                await sacConnection.ExecuteAsync("DELETE FROM Config");
                for (int i = 0; i < intTotalRecords; i++)
                {
                    lstConfigs.Add(FromDataRow(dtConfigs.Rows[i]));
                    upbProgress(i + 1, intTotalRecords, "Config");
                }
            }
            catch (Exception e)
            {
                eError("Config", e);
            }
            finally
            {
                urResult("Config");
            }

            return await sacConnection.InsertAllAsync(lstConfigs, true);
        }

        /// <summary>
        /// Gets the Config with the name from the local database, or null.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="strConfigName">The Config name.</param>
        public static async Task<Config> GetConfig(SQLiteAsyncConnection sacConnection, string strConfigName)
        {
            await sacConnection.CreateTableAsync<Config>();
            return await sacConnection.Table<Config>().FirstOrDefaultAsync(o => o.ConfigName == strConfigName);
        }

        /// <summary>
        /// Creates the Config object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Config FromDataRow(DataRow drRow)
        {
            Config cConfig = new Config();

            if (CheckColumn(drRow, "ConfigName")) { cConfig.ConfigName = drRow["ConfigName"].ToString(); }
            if (CheckColumn(drRow, "ConfigValue")) { cConfig.ConfigValue = drRow["ConfigValue"].ToString(); }

            return cConfig;
        }
    }
}
