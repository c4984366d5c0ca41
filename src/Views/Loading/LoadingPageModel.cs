/*
 * Page model for searching loadings in a SQL database by a start and end date, and for opening the
 * selected loading in a detail page. Search opens a connection, runs Models.Loading.GetLoadings
 * off the UI thread and replaces Loadings with the result. LoadOrder pushes LoadingDetailPageModel
 * with SelectedLoading as its init data. Each command has a bool flag read by its CanExecute
 * lambda. The flag is cleared with ChangeCanExecute when the command starts and restored in
 * finally, so the control bound to it stays disabled while the command runs. Init runs one search
 * with the default dates.
 */
using System;
using FreshMvvm;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Models;

namespace ALTALIX.Views.Loading
{
    public class LoadingPageModel : BasePageModel
    {
        #region Declarations
        /// <summary>
        /// Stays null until the view sets it, and LoadOrder refuses to navigate while it is null.
        /// </summary>
        private Models.Loading m_lSelectedLoading = null;
        public Models.Loading SelectedLoading
        {
            get { return m_lSelectedLoading; }
            set
            {
                m_lSelectedLoading = value;
                RaisePropertyChanged("SelectedLoading");
            }
        }

        private ObservableCollection<Models.Loading> m_ocLoadings = new ObservableCollection<Models.Loading>();
        public ObservableCollection<Models.Loading> Loadings
        {
            get { return m_ocLoadings; }
            set
            {
                m_ocLoadings = value;
                RaisePropertyChanged("Loadings");
            }
        }

        /// <summary>
        /// Captured when the page model is constructed and passed unchanged to GetLoadings as the
        /// lower bound.
        /// </summary>
        private DateTime m_dtStartDate = DateTime.Now;
        public DateTime StartDate
        {
            get { return m_dtStartDate; }
            set
            {
                m_dtStartDate = value;
                RaisePropertyChanged("StartDate");
            }
        }

        /// <summary>
        /// Defaults to seven days after construction time, so a model built at 09:00 on a Monday
        /// searches up to 09:00 the next Monday.
        /// </summary>
        private DateTime m_dtEndDate = DateTime.Now.AddDays(7);
        public DateTime EndDate
        {
            get { return m_dtEndDate; }
            set
            {
                m_dtEndDate = value;
                RaisePropertyChanged("EndDate");
            }
        }
        #endregion

        #region Command Declarations

        #region Search Command Declarations
        /// <summary>
        /// Read by SearchCommand's CanExecute lambda, so a second tap can't start an overlapping
        /// query while one is running.
        /// </summary>
        private bool m_blnSearchCommandCanExecute = true;
        public Command SearchCommand { get; }
        private async void Search()
        {
            ScreenLoading("Loading...");
            try
            {
                m_blnSearchCommandCanExecute = false;
                // Without this call, bound controls would not re-query CanExecute and would stay
                // enabled.
                SearchCommand.ChangeCanExecute();
                using (SqlConnection cnn = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    await cnn.OpenAsync();
                    try
                    {
                        // Replaces the whole collection instead of filling the old one, so bound
                        // lists refresh once through the Loadings change notification. The query
                        // runs off the UI thread.
                        Loadings = new ObservableCollection<Models.Loading>(await Task.Run(() => Models.Loading.GetLoadings
                            (cnn, StartDate, EndDate)));
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // If the connection or query fails, Loadings keeps its previous contents because
                // the assignment never ran.
                await ManageExceptions(ex, "Failed to search loading!");
            }
            finally
            {
                // Runs on success and on failure, so the busy indicator clears and the command is
                // enabled again.
                ScreenFinished();
                m_blnSearchCommandCanExecute = true;
                SearchCommand.ChangeCanExecute();
            }
        }
        #endregion

        #region Load Order Command Declarations
        private bool m_blnLoadOrderCommandCanExecute = true;
        public Command LoadOrderCommand { get; }
        private async void LoadOrder()
        {
            try
            {
                m_blnLoadOrderCommandCanExecute = false;
                LoadOrderCommand.ChangeCanExecute();
                // Reported to the user through ManageExceptions in the catch block, like any other
                // error.
                if (SelectedLoading == null)
                    throw new AlertException("Loading has not been selected!");
                
                await CoreMethods.PushPageModel<LoadingDetailPageModel>(SelectedLoading,
                    false, true);
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Failed to load order!");
            }
            finally
            {
                m_blnLoadOrderCommandCanExecute = true;
                LoadOrderCommand.ChangeCanExecute();
            }
        }
        #endregion

        #endregion

        #region Constructor
        public LoadingPageModel() : base()
        {
            // Created here because the command properties are get-only, and each lambda reads its
            // flag at query time.
            SearchCommand = new Command(Search, () => { return m_blnSearchCommandCanExecute; });
            LoadOrderCommand = new Command(LoadOrder, () => { return m_blnLoadOrderCommandCanExecute; });            
        }
        #endregion

        #region Lifecycle Events
        /// <summary>
        /// Starts the first search when the page opens, using the StartDate and EndDate defaults.
        /// </summary>
        public override async void Init(object initData)
        {
            ScreenLoading("Loading...");
            base.Init(initData);
            try
            {
                Search();
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Initial form load failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }       
        #endregion
    }
}
