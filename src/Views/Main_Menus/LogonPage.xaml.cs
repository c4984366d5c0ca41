/*
 * Backs the operator sign-in screen. The page only loads its XAML, while the page model holds the
 * typed code and password. Its login command checks them against the employee record read from the
 * local SQLite database. On a match the employee is stored in the app settings and the root
 * navigation switches to the main container. Every failure is raised as an alert and passed to the
 * shared exception handler. The command is disabled while a login runs, and both fields are
 * cleared afterward whatever the outcome.
 */
using System;

using FreshMvvm;
using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Models;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Main_Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogonPage : BaseInitialPage
    {
        public LogonPage()
        {
            InitializeComponent();
        }
    }
    public class LogonPageModel : BasePageModel
    {
        private string m_strOperatorCode = "";
        private string m_strOperatorPassword = "";
        /// <summary>
        /// Read by the command's can-execute check. Login sets it to false at the start and back to
        /// true in finally, so further taps are refused while a login is being awaited.
        /// </summary>
        private bool m_blnLoginCommandCanExecute = true;

        public LogonPageModel()
        {
            // Both delegates ignore the command parameter.
            LoginCommand = new Xamarin.Forms.Command((param) => Login(), (param) => m_blnLoginCommandCanExecute);
        }
        public string LicensedCompany { get { return AppSettings.LicensedCompany; } }

        #region Interface Properties
        public string OperatorCode
        {
            get { return m_strOperatorCode; }
            set
            {
                m_strOperatorCode = value;
                RaisePropertyChanged(nameof(OperatorCode));
            }
        }

        public string OperatorPassword
        {
            get { return m_strOperatorPassword; }
            set
            {
                m_strOperatorPassword = value;
                RaisePropertyChanged(nameof(OperatorPassword));
            }
        }
        #endregion Interface Properties

        #region Interface Methods
        public Xamarin.Forms.Command LoginCommand { get; }

        private async void Login()
        {
            ScreenLoading("Login...");
            try
            {
                m_blnLoginCommandCanExecute = false;
                LoginCommand.ChangeCanExecute();
                if (string.IsNullOrWhiteSpace(OperatorCode))
                {
                    throw new AlertException("Please enter a valid Operator Code!");
                }
                else if (string.IsNullOrWhiteSpace(OperatorPassword))
                {
                    throw new AlertException("Please enter a valid Password!");
                }
                else
                {
                    // The record is fetched by operator code alone and the password is compared
                    // afterward, so an unknown code and a wrong password end in the same message.
                    Employee employee = await Employee.GetEmployee(SQLiteDatabase, OperatorCode, "");
                    if (employee == null)
                    {
                        throw new AlertException("Invalid Operator Code or Password!");
                    }
                    else
                    {
                        if (OperatorPassword == employee.EmployeePassword)
                        {
                            AppSettings.Employee = employee;
                            CoreMethods.SwitchOutRootNavigation(MyNavigationContainerNames.MainContainer);
                        }
                        else
                        {
                            throw new AlertException("Invalid Operator Code or Password!");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Login has failed!");
            }
            finally
            {
                // Runs after success or failure alike, so the entries are blank the next time the
                // screen is shown.
                OperatorCode = "";
                OperatorPassword = "";
                ScreenFinished();
                m_blnLoginCommandCanExecute = true;
                LoginCommand.ChangeCanExecute();
            }

        }
        #endregion Interface Methods
    }
}
