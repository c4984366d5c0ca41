/*
 * Supplies the state and commands that derived page models share. Each instance opens its own
 * SQLite async connection when constructed and exposes bindable title, heading, busy, enabled and
 * loading-text properties that raise change notifications. It wires six commands to handlers that
 * navigate through FreshMvvm's CoreMethods. Derived models bracket long work with ScreenLoading
 * and ScreenFinished, which flip IsBusy and IsPageEnabled together. They pass caught errors to
 * ManageExceptions, which shows them and logs all but alert-type ones through the same connection.
 */
using FreshMvvm;
using SQLite;
using ALTALIX.Controls;
using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Models;
using ALTALIX.Views.Settings;
using ALTALIX.Views.Validation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ALTALIX.Views
{
    public class BasePageModel : FreshMvvm.FreshBasePageModel
    {
        private string m_strTitle = string.Empty;
        private string m_strHeading = string.Empty;
        private SQLiteAsyncConnection m_sacSQLiteDatabase;
        private bool m_isBusy = false;
        private bool m_isPageEnabled = false;
        private string m_loadingText = "Loading ...";

        public BasePageModel()
        {
            // The page starts enabled, overriding the field initializer's false, so bound controls
            // accept input until ScreenLoading runs.
            m_isPageEnabled = true;
            m_isBusy = false;

            CheckForUpdateCommand = new Command(DoCheckForUpdate);
            DownloadDataCommand = new Command(DownloadData);
            SettingCommand = new Command(Setting);
            DatabaseSettingCommand = new Command(DatabaseSetting);
            LogOutCommand = new Command(LogOut);
            CloseAppCommand = new Command(CloseApp);

            // The true argument has sqlite-net store DateTime values as ticks. A new connection is
            // created for every page model instance rather than shared.
            SQLiteDatabase = new SQLiteAsyncConnection(AppSettings.SQLiteConnection, true);
        }

        public SQLiteAsyncConnection SQLiteDatabase
        {
            get { return m_sacSQLiteDatabase; }
            set 
            {
                m_sacSQLiteDatabase = value;
                this.RaisePropertyChanged("SQLiteDatabase");
            }
        }

        public bool IsWindowsPhone => Device.OS == TargetPlatform.WinPhone;

        public Thickness MyPadding
        {
            get
            {

                // Android gets a 25-unit top inset instead of 10, so the padding is
                // Thickness(10,25,10,10) there and a uniform 10 elsewhere.
                if (Device.OS == TargetPlatform.Android)
                    return new Thickness(10, 25, 10, 10);
                else
                    return new Thickness(10, 10, 10, 10);
            }
        }

        public string AppVersion => AppInfo.VersionString;

        public string Title
        {
            get { return m_strTitle; }
            set 
            {
                m_strTitle = value;
                this.RaisePropertyChanged("Title");
            }
        }

        public string Heading
        {
            get { return m_strHeading; }
            set 
            {
                m_strHeading = value;
                this.RaisePropertyChanged("Heading");
            }
        }

        public bool IsBusy
        {
            get { return m_isBusy; }
            set 
            {
                m_isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public bool IsPageEnabled
        {
            get 
            {
                return m_isPageEnabled;
            }
            set 
            {
                m_isPageEnabled = value;
                this.RaisePropertyChanged("IsPageEnabled");
            }
        }

        public string LoadingText
        {
            get
            {
                return m_loadingText;
            }
            set
            {
                m_loadingText = value;
                this.RaisePropertyChanged("LoadingText");
            }
        }
        /// <summary>
        /// The signature matches an EventHandler so this can be attached to an event. It first pops
        /// the stack to its root with animation, then swaps the root navigation to the login
        /// container.
        /// </summary>
        public async void AutoLogout(object sender, EventArgs e)
        {
            await CoreMethods.PopToRoot(true);
            CoreMethods.SwitchOutRootNavigation(MyNavigationContainerNames.LoginContainer);
        }

        public async Task ManageExceptions(Exception ex, string strError = "")
        {
            // Alert-type exceptions are shown under an "Alert" title with their own message and
            // are not logged. Every other exception is shown as an error and then logged.
            if (ex is AlertException)
            {
                await CoreMethods.DisplayAlert("Alert", ex.Message, "Ok");
            }
            else
            {
                // A non-blank strError replaces the exception message in the dialog, but the log
                // still receives the original exception.
                if (string.IsNullOrWhiteSpace(strError))
                {
                    await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
                }
                else
                {
                    await CoreMethods.DisplayAlert("Error", strError, "Ok");
                }

                await DebugLog.Log(SQLiteDatabase, ex);
            }
        }

        public Command DownloadDataCommand { get; }
        private async void DownloadData()
        {
            await CoreMethods.PushPageModel<DownloadDataPageModel>(true);
        }

        public Command SettingCommand { get; }
        private async void Setting()
        {
            await CoreMethods.PushPageModel<SettingsPageModel>(true);
        }

        public Command DatabaseSettingCommand { get; }
        private async void DatabaseSetting()
        {
            await CoreMethods.PushPageModel<DatabaseSettingsPageModel>(true);
        }

        public Command CheckForUpdateCommand { get; }
        private async void DoCheckForUpdate()
        {
            if (await Updating.UpdateManager.CheckForUpdates())
            {
                if (await CoreMethods.DisplayAlert("Update", "There is an update available! Do you wish to install?", "Yes", "No"))
                {
                    // UpdateUIPage is a page, not a page model, so it is pushed on the
                    // application's main navigation directly instead of through CoreMethods.
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Updating.UpdateManager.UpdateUIPage());
                }
            }
            else {
                await CoreMethods.DisplayAlert("Update", "You are already using the latest version.", "Ok");
            }
        }

        public Command CloseAppCommand { get; }
        private void CloseApp()
        {
            Xamarin.Forms.Application.Current.Quit();
        }

        public Command LogOutCommand { get; }
        private async void LogOut()
        {
            // LogOut runs as async void, so nothing awaits it; this catch keeps a failure from
            // escaping and shows it in a dialog instead.
            try
            {
                if (await CoreMethods.DisplayAlert("Confirmation", "Are you sure you want to log out?", "YES", "NO"))
                {
                    this.CoreMethods.SwitchOutRootNavigation(MyNavigationContainerNames.LoginContainer);
                }
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Pair each call with ScreenFinished. For example, ScreenLoading("Saving") sets
        /// LoadingText to "Saving", disables the page and sets IsBusy until ScreenFinished runs.
        /// </summary>
        protected void ScreenLoading(string message = "Loading...")
        {
            LoadingText = message;
            IsPageEnabled = false;
            IsBusy = true;
        }

        protected void ScreenFinished()
        {
            // Restores input and clears IsBusy but leaves LoadingText as last set.
            IsPageEnabled = true;
            IsBusy = false;
        }
    }
}
