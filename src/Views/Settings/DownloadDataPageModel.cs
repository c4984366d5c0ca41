/*
 * Downloads reference tables from SQL Server into the local SQLite database as soon as the page
 * model is created, and exposes progress through bindable properties. The constructor starts
 * SyncData without awaiting it. SyncData checks the connection, opens one SqlConnection and loads
 * each table in a fixed order, passing UpdateProgressBar, UpdateResult and Error as callbacks.
 * Right after Config is loaded, SetConfigs copies menu and licence settings from SQLite into
 * AppSettings. SyncFinished ends up true on every path.
 */
using System;
using System.Data.SqlClient;
using Xamarin.Forms;
using Xamarin.Essentials;
using FreshMvvm;
using SQLite;
using System.Collections.Generic;
using Newtonsoft.Json;
using ALTALIX.Models;
using ALTALIX.Helpers;
using System.Threading.Tasks;

namespace ALTALIX.Views.Settings
{
    public class DownloadDataPageModel : BasePageModel
    {

        private bool m_blnHasErrorOcurred = false;
        private String m_strSyncStatus;
        private String m_strSyncResult;
        private bool m_blnSyncFinished;
        private Double m_dblSyncProcess;

        public String SyncStatus
        { 
            get => m_strSyncStatus;
            set
            {
                m_strSyncStatus = value;
                RaisePropertyChanged("SyncStatus");
            }
        }

        public String SyncResult
        {
            get => m_strSyncResult;
            set
            {
                m_strSyncResult = value;
                RaisePropertyChanged("SyncResult");
            }
        }

        public bool SyncFinished
        {
            get => m_blnSyncFinished;
            set
            {
                m_blnSyncFinished = value;
                RaisePropertyChanged("SyncFinished");
            }
        }

        public Double SyncProcess
        {
            get => m_dblSyncProcess;
            set
            {
                m_dblSyncProcess = value;
                RaisePropertyChanged("SyncProcess");
            }
        }

        /// <summary>
        /// Converts the step to a double before dividing so the fraction is not truncated to 0. For
        /// example, step 3 of 8 gives 0.375 for the bar and "(37%)" in the text, because the cast
        /// to int drops the fraction.
        /// </summary>
        private void UpdateProgressBar(int intCurrStep, int intTotalSteps, String strTableName)
        {
            var dblCurrStep = intCurrStep * 1.0 / intTotalSteps;
            var intPercent = (int)(dblCurrStep * 100.0);
            var strPercent = "(" + intPercent + "%)";
            
            SyncProcess = dblCurrStep;
            SyncStatus = "Downloading " + strTableName + "..." + strPercent;
        }

        void UpdateResult(String strTableName)
        {   
            // Each entry is prepended to the existing text, so the latest table appears at the
            // top.
            SyncResult = "\r\n->" + strTableName + "\r\n" + "Done" + SyncResult;
        }

        void Error(String strTableName, Exception ex)
        {
            // Same format as UpdateResult, but shows the exception message instead of "Done".
            SyncResult = "\r\n->" + strTableName + "\r\n" + "Failed: " + ex.Message + SyncResult;
        }

        private async void SyncData()
        {
            try
            {
                // Clears any output from an earlier run before starting.
                SyncFinished = false;
                SyncResult = "";

                // Stops before opening the connection and shows a readable message. The outer
                // finally also sets SyncFinished after this return.
                if (!General.TestConnection(AppSettings.SQLConnectionString, false))
                {
                    SyncStatus = "Download Data Error!";
                    SyncFinished = true;
                    SyncResult = "Unable to connect to SQL Server. Please check the wifi connection or application settings.";
                    return;
                }

                using (var SQLConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {                   
                    await SQLConnection.OpenAsync();
                    try
                    {
                        await Config.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        // Must follow Config.Load, because SetConfigs reads the config rows that
                        // have just been written to SQLite.
                        await SetConfigs();
                        await Employee.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        await Warehouse.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        await Location.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        await Status.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        await SampleState.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        await Customer.Load(SQLConnection, SQLiteDatabase, UpdateProgressBar, UpdateResult, Error);
                        await Task.Delay(100);
                        SyncStatus = "Download Data Completed!";
                    }
                    finally
                    {
                        // Closes the connection even when a Load throws. The exception still
                        // reaches the outer catch.
                        SQLConnection.Close();
                    }
                }   
            }
            catch (Exception ex)
            {
                // Any failure, including a failed OpenAsync, ends the whole sync, and later tables
                // are not loaded.
                await ManageExceptions(ex);
                SyncStatus = "Error. Please try again!";
            }
            finally
            {
                // Re-enables the finished state on success, on failure and after the early return.
                SyncFinished = true;
            }
        }

        private async Task SetConfigs()
        {
            try
            {
                // If MainMenuItems is missing, the default menu is used. If LicensedCompany is
                // missing, the current AppSettings value stays unchanged.
                var oMainMenuItems = await Config.GetConfig(SQLiteDatabase, "MainMenuItems");
                if (oMainMenuItems != null)
                {
                    AppSettings.MainMenuItems = JsonConvert.DeserializeObject<List<TabViewDefiner.Tab>>(oMainMenuItems.ConfigValue);
                }
                else
                {
                    AppSettings.MainMenuItems = TabViewDefiner.DefaultMainMenu();
                }

                var oLicensedCompany = await Config.GetConfig(SQLiteDatabase, "LicensedCompany");
                if (oLicensedCompany != null)
                {
                    AppSettings.LicensedCompany = oLicensedCompany.ConfigValue;
                }
            }
            catch (Exception ex)
            {
                // Errors here are handled locally, so the remaining table downloads still run.
                await ManageExceptions(ex);
            }
            
        }

        public Command CloseCommand { get; }

        private async void Close()
        {
            // Passes the string "TEMP_DATA" to the previous page model when this page is popped.
            await CoreMethods.PopPageModel("TEMP_DATA");
        }

        public DownloadDataPageModel()
        {
            CloseCommand = new Command(Close);

            SyncStatus = "Please wait...";
            SyncFinished = false;
            // Starts the download on a background task as soon as the page model is built, without
            // waiting for it to finish.
            Task.Run(() => { SyncData(); } );
        }
    }
}
