using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using ALTALIX.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace ALTALIX.Helpers
{
    /// <summary>
    /// AppSettings Class.
    /// </summary>
    public static class AppSettings
    {
        #region Properties
        /// <summary>
        /// Gets the cross settings current.
        /// </summary>
        private static ISettings Settings => CrossSettings.Current;

        /// <summary>
        /// The device name
        /// </summary>
        private const string DEVICE_NAME = "Android Scanner";
        /// <summary>
        /// The Employee
        /// </summary>
        private const string EMPLOYEE = "";
        /// <summary>
        /// The SQLite database connection string.
        /// </summary>
        private const string SQLITE_CONNECTION = "WMSMobileDB.db3";
        /// <summary>
        /// The SQL database connection string.
        /// </summary>
        private const string SQL_CONNECTION_STRING = "";
        /// <summary>
        /// The SQL database IP address.
        /// </summary>
        private const string SQL_DB_SERVER_NAME = "";
        /// <summary>
        /// The SQL database name.
        /// </summary>
        private const string SQL_DB_NAME = "";
        /// <summary>
        /// The SQL database login.
        /// </summary>
        private const string SQL_DB_LOGIN = "";
        /// <summary>
        /// The SQL database password.
        /// </summary>
        private const string SQL_DB_PASSWORD = "";
        /// <summary>
        /// Licensed Company.
        /// </summary>
        private const string LICENSED_COMPANY = "";
        /// <summary>
        /// Is Zebra Scanner.
        /// </summary>
        private const bool IS_ZEBRA_SCANNER = true;
        /// <summary>
        /// Main menu items.
        /// </summary>
        private const string MAIN_MENU_ITEMS = "";

        /// <summary>
        /// Gets or sets the Device Name.
        /// </summary>
        public static string DeviceName
        {
            // Each property reads and writes the platform settings store directly, so values
            // survive app restarts.
            get { return Settings.GetValueOrDefault("DeviceName", DEVICE_NAME); }
            set { Settings.AddOrUpdateValue("DeviceName", value); }
        }

        /// <summary>
        /// Gets or sets the Employee.
        /// </summary>
        public static Employee Employee
        {
            // An empty stored string is the "not set" marker and maps to null instead of being
            // deserialised.
            get { var emp = Settings.GetValueOrDefault("Employee", EMPLOYEE); if (emp == EMPLOYEE) { return null; } return JsonConvert.DeserializeObject<Employee>(emp); }
            // Setting null stores the JSON text "null", which the getter then deserialises back to
            // null.
            set { var emp = JsonConvert.SerializeObject(value); Settings.AddOrUpdateValue("Employee", emp); }
        }

        /// <summary>
        /// Gets or sets the SQLite database connection String.
        /// </summary>
        public static string SQLiteConnection
        {
            // The default is a file path under the local application data folder, not a full
            // connection string.
            get { return Settings.GetValueOrDefault("SQLiteConnection", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SQLITE_CONNECTION)); }
            set { Settings.AddOrUpdateValue("SQLiteConnection", value); }
        }

        /// <summary>
        /// Gets or sets the SQL database connection String.
        /// </summary>
        public static string SQLConnectionString
        {
            // Empty by default; the connection must be configured before server calls can work.
            get { return Settings.GetValueOrDefault("SQLConnectionString", SQL_CONNECTION_STRING); }
            set { Settings.AddOrUpdateValue("SQLConnectionString", value); }
        }

        /// <summary>
        /// Gets or sets the SQL database IP Address.
        /// </summary>
        public static string SQLDBServerName
        {
            get { return Settings.GetValueOrDefault("SQLDBServerName", SQL_DB_SERVER_NAME); }
            set { Settings.AddOrUpdateValue("SQLDBServerName", value); }
        }

        /// <summary>
        /// Gets or sets the SQL database name.
        /// </summary>
        public static string SQLDBName
        {
            get { return Settings.GetValueOrDefault("SQLDBName", SQL_DB_NAME); }
            set { Settings.AddOrUpdateValue("SQLDBName", value); }
        }

        /// <summary>
        /// Gets or sets the SQL database login.
        /// </summary>
        public static string SQLDBLogin
        {
            get { return Settings.GetValueOrDefault("SQLDBLogin", SQL_DB_LOGIN); }
            set { Settings.AddOrUpdateValue("SQLDBLogin", value); }
        }

        /// <summary>
        /// Gets or sets the SQL database password.
        /// </summary>
        public static string SQLDBPassword
        {
            get { return Settings.GetValueOrDefault("SQLDBPassword", SQL_DB_PASSWORD); }
            set { Settings.AddOrUpdateValue("SQLDBPassword", value); }
        }

        /// <summary>
        /// Gets or sets the Main Menu Items.
        /// </summary>
        public static List<TabViewDefiner.Tab> MainMenuItems
        {
            // An empty stored value means no saved menu, so null is returned and callers must
            // supply their own default.
            get { var menu = Settings.GetValueOrDefault("MainMenuItems", MAIN_MENU_ITEMS); if (menu == MAIN_MENU_ITEMS) { return null; } return JsonConvert.DeserializeObject<List<TabViewDefiner.Tab>>(menu); }
            // The tab list is kept as JSON text because the settings store only holds simple
            // values.
            set { var menu = JsonConvert.SerializeObject(value); Settings.AddOrUpdateValue("MainMenuItems", menu); }
        }

        /// <summary>
        /// Gets or sets the Licensed Company.
        /// </summary>
        public static string LicensedCompany
        {
            get { return Settings.GetValueOrDefault("LicensedCompany", LICENSED_COMPANY); }
            set { Settings.AddOrUpdateValue("LicensedCompany", value); }
        }

        /// <summary>
        /// Gets or sets the Is Zebra Scanner.
        /// </summary>
        public static bool IsZebraScanner
        {
            // Defaults to true when the setting has never been written.
            get { return Settings.GetValueOrDefault("IsZebraScanner", IS_ZEBRA_SCANNER); }
            set { Settings.AddOrUpdateValue("IsZebraScanner", value); }
        }

        #endregion
    }
}
