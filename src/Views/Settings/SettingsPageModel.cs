/*
 * Exposes settings values to the settings screen for binding, reading and writing them through the
 * shared AppSettings store. Each setter writes to AppSettings first and then raises a change
 * notification so that bound controls refresh. The constructor wires LogsCommand to Logs, which
 * shows a loading indicator, navigates to the log page model and clears the indicator even when
 * navigation fails.
 */
using ALTALIX.Models;
using ALTALIX.Helpers;
using ALTALIX.Views.Log;
using System;
using Xamarin.Forms;

namespace ALTALIX.Views.Settings
{
	public class SettingsPageModel : BasePageModel
    {     	
        public string DeviceName
        {
            get
            {
                return AppSettings.DeviceName;
            }
            set
            {
                AppSettings.DeviceName = value;
                RaisePropertyChanged(nameof(DeviceName));
            }
        }

        public string Version
        {
            get
            {
                // The page label already shows "Version:".
                return AppVersion;
            }
        }

        public string OperatorName
        {
            get
            {
                if (AppSettings.Employee != null)
                {
                    // Joins the two names with one space, so "First" and "Last" give "First Last".
                    // With no employee, the result is an empty string rather than null.
                    return AppSettings.Employee.EmployeeFirstName + " " + AppSettings.Employee.EmployeeLastName;
                }
                return "";
            }
        }

        public bool IsZebraScanner
        {
            get
            {
                return AppSettings.IsZebraScanner;
            }
            set
            {
                AppSettings.IsZebraScanner = value;
                RaisePropertyChanged(nameof(IsZebraScanner));
            }
        }

        public Command LogsCommand { get; }
        private async void Logs()
        {
            ScreenLoading("Loading...");

            try
            {
                await CoreMethods.PushPageModel<LogPageModel>(true);               
            }
            catch (Exception ex)
            {
                // Navigation errors are handled here because Logs is async void, so an exception
                // would otherwise escape where no caller can catch it.
                await ManageExceptions(ex, "An error has occured!");
            }
            finally
            {
                ScreenFinished();
            }
        }

		public SettingsPageModel()
		{
            // Command runs Logs without awaiting it, so Execute returns before navigation
            // finishes.
            LogsCommand = new Command(Logs);
		} 
	}
}
