/*
 * Builds the app's start-up UI and settings: both constructors put the logon navigation container
 * in place as the main page, the string-taking one then decrypts a launch string into SQL settings
 * in AppSettings, and both finally start the update manager and subscribe to its event. The update
 * handler prompts and pushes on Current.MainPage, so the page is set first.
 */
using FreshMvvm;
using ALTALIX.Helpers;
using ALTALIX.Views;
using ALTALIX.Views.Main_Menus;
using System;
using System.Data.SqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Xamarin.Forms.Application
    {
        public const string PASSWORD = "CONFIGURATION_PASSWORD_PLACEHOLDER";

        public App ()
        {
            InitializeComponent();

            SetMainPage();

            Updating.UpdateManager.Init();
            Updating.UpdateManager.UpdateAvailable += UpdateManager_UpdateAvailable;
        }

        public App(string strExtra)
        {
            InitializeComponent();

            SetMainPage();
            LoadConfiguration(strExtra);

            Updating.UpdateManager.Init();
            Updating.UpdateManager.UpdateAvailable += UpdateManager_UpdateAvailable;
        }

        static void LoadConfiguration(string strExtra = null)
        {
            if (strExtra != null && strExtra.Length > 0)
            {
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder();

                // Only the first comma-separated field is used; for example a decrypted "Data
                // Source=srv;Initial Catalog=db;User ID=u;Password=p" becomes strArr[0].
                string[] strArr = Security.Decrypt(strExtra, PASSWORD).Split(',');
                if (strArr.Length > 0)
                {
                    // Assigning parses the text and throws ArgumentException if it is malformed;
                    // the fields below are read back from the parsed builder, so the example gives
                    // DataSource "srv" and InitialCatalog "db".
                    sqlConnectionStringBuilder.ConnectionString = strArr[0];
                    AppSettings.SQLConnectionString = sqlConnectionStringBuilder.ConnectionString;
                    AppSettings.SQLDBServerName = sqlConnectionStringBuilder.DataSource;
                    AppSettings.SQLDBName = sqlConnectionStringBuilder.InitialCatalog;
                    AppSettings.SQLDBLogin = sqlConnectionStringBuilder.UserID;
                    AppSettings.SQLDBPassword = sqlConnectionStringBuilder.Password;
                }
            }
        }

        private static void SetMainPage()
        {
            // The mapper must be set before the resolves below, since it decides which page each
            // page model gets.
            FreshPageModelResolver.PageModelMapper = new Views.MyFreshPageModelMapper();

            Page logonPage = FreshPageModelResolver.ResolvePageModel<LogonPageModel>();
            Page mainPage = FreshPageModelResolver.ResolvePageModel<MainPageModel>();

            FreshNavigationContainer navigationContainerLogin = new FreshNavigationContainer(logonPage, MyNavigationContainerNames.LoginContainer);
            // Only the login container is coloured; a missing resource key throws here.
            navigationContainerLogin.BarTextColor = (Color)Current.Resources["NavigationBarTextColor"];
            navigationContainerLogin.BarBackgroundColor = (Color)Current.Resources["NavigationBarBackgroundColor"];

            // The main container is created under its own name, but only the login container
            // becomes MainPage.
            FreshNavigationContainer navigationContainerMain = new FreshNavigationContainer(mainPage, MyNavigationContainerNames.MainContainer);
            Current.MainPage = navigationContainerLogin;
        }

        async void UpdateManager_UpdateAvailable()
        {
            // As an async void handler, any exception after the await does not reach
            // UpdateManager.
            bool bDownload = await App.Current.MainPage.DisplayAlert("Alert", "There is an update available! Do you wish to install?", "Yes", "No");
            if (bDownload)
            {
                await App.Current.MainPage.Navigation.PushAsync(new Updating.UpdateManager.UpdateUIPage());
            }
        }

        protected override void OnStart ()
        {
        }

        protected override void OnSleep ()
        {
        }

        protected override void OnResume ()
        {
        }
    }
}
