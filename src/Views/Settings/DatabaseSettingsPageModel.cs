/*
 * Backs the database settings screen with server, database, login and password properties that
 * read and write straight through to AppSettings. TestSaveCommand runs TestSave, which builds a
 * connection string from those four values, stores it in AppSettings, tests it and shows the
 * result in an alert. A flag behind the command's can-execute check disables the command while a
 * test runs.
 */
using System;
using System.Data.Common;

using Xamarin.Forms;

using ALTALIX.Models;
using ALTALIX.Helpers;
using ALTALIX.Exceptions;

namespace ALTALIX.Views.Settings
{
    public class DatabaseSettingsPageModel : BasePageModel
    {
        #region - properties
        public string SQLDBServerName
        {
            get { return AppSettings.SQLDBServerName; }
            // Each set writes to AppSettings at once and then notifies the bound view, so there is
            // no separate save step for the field values.
            set
            {
                AppSettings.SQLDBServerName = value;
                RaisePropertyChanged("SQLDBServerName");
            }
        }

        public string SQLDBName
        {
            get { return AppSettings.SQLDBName; }
            set
            {
                AppSettings.SQLDBName = value;
                RaisePropertyChanged("SQLDBName");
            }
        }

        public string SQLDBLogin
        {
            get { return AppSettings.SQLDBLogin; }
            set
            {
                AppSettings.SQLDBLogin = value;
                RaisePropertyChanged("SQLDBLogin");
            }
        }

        public string SQLDBPassword
        {
            get { return AppSettings.SQLDBPassword; }
            set
            {
                AppSettings.SQLDBPassword = value;
                RaisePropertyChanged("SQLDBPassword");
            }
        }
        #endregion
        #region - commands

        /// <summary>
        /// Read by the can-execute delegate; it is false while TestSave runs, so repeated taps
        /// cannot start overlapping tests.
        /// </summary>
        private bool m_blnTestSaveCommandCanExecute = true;
        public Command TestSaveCommand { get; }

        private async void TestSave()
        {
            ScreenLoading("Loading...");
            try
            {
                m_blnTestSaveCommandCanExecute = false;
                TestSaveCommand.ChangeCanExecute();

                // The builder quotes values that contain separators such as semicolons, so a
                // password like a;b stays one value.
                var builder = new DbConnectionStringBuilder();
                builder["Data Source"] = SQLDBServerName;
                builder["Initial Catalog"] = SQLDBName;
                builder["User ID"] = SQLDBLogin;
                builder["Password"] = SQLDBPassword;
                var strConnectionString = builder.ConnectionString;

                // Stored before testing, so the new connection string is kept even when the test
                // fails.
                AppSettings.SQLConnectionString = strConnectionString;

                if (General.TestConnection(strConnectionString, 5, false))
                {
                    await CoreMethods.DisplayAlert("Information", "Tested Successfully!", "OK");
                }
                else
                {
                    await CoreMethods.DisplayAlert("Information", "Tested Failed!", "OK");
                }
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "");
            }
            finally
            {
                ScreenFinished();

                // Runs in finally, so the command is re-enabled after success, failure or an
                // exception.
                m_blnTestSaveCommandCanExecute = true;
                TestSaveCommand.ChangeCanExecute();
            }
        }
        #endregion

        #region - constructors, destructors
        public DatabaseSettingsPageModel()
        {
            TestSaveCommand = new Command(TestSave, () => m_blnTestSaveCommandCanExecute == true);
        }
        #endregion
    }
}
