/*
 * Lists orders for either picking or truck loading, with the mode set by a title string passed in
 * as init data. Init and ReverseInit both load the status list from the local SQLite database and
 * then fetch orders from SQL Server for the StartDate to EndDate range. The fetched orders go into
 * Orders, with a copy in FilteredOrders. SearchCommand narrows FilteredOrders from Orders, and
 * SelectOrderCommand opens the next page for SelectedOrder. Init and SelectOrder both compare
 * OrderTitle with the literal "Order Picking", so the title string is what ties the mode together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using FreshMvvm;
using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Models;
using ALTALIX.Views.Trucks;
using System.Data.SqlClient;

namespace ALTALIX.Views.Orders
{
    public class OrderPickingPageModel : BasePageModel
    {
        #region Backing Fields

        /// <summary>
        /// This default matches the literal that Init and SelectOrder compare against, so with no
        /// init data the page runs in picking mode.
        /// </summary>
        string m_strOrderTitle = "Order Picking";
        string m_strOrderButtonLabel = "Pick Order";

        Order m_oSelectedOrder = null;
        List<Order> m_lstOrders = new List<Order>();
        ObservableCollection<Order> m_lstFilteredOrders = new ObservableCollection<Order>();

        /// <summary>
        /// GetOrders passes only the .Date part of both bounds, so a start at 14:30 becomes
        /// midnight of that day, and the end becomes midnight seven days later.
        /// </summary>
        DateTime m_dtStartDate = DateTime.Now;
        DateTime m_dtEndDate = DateTime.Now.AddDays(7);

        string m_strSearchText = string.Empty;

        /// <summary>
        /// SelectOrderCommand's CanExecute reads this flag. SelectOrder clears it while a
        /// navigation runs, so repeated taps cannot push a second page.
        /// </summary>
        bool m_blnSelectOrderCommandCanExecute = true;

        #endregion

        #region PublicProperties

        public string OrderTitle
        {
            get
            {
                return m_strOrderTitle;
            }
            set
            {
                m_strOrderTitle = value;
                RaisePropertyChanged(nameof(OrderTitle));
            }
        }

        public string OrderButtonLabel
        {
            get
            {
                return m_strOrderButtonLabel;
            }
            set
            {
                m_strOrderButtonLabel = value;
                RaisePropertyChanged(nameof(OrderButtonLabel));
            }
        }


        public Order SelectedOrder
        {
            get { return m_oSelectedOrder; }
            set
            {
                m_oSelectedOrder = value;
                RaisePropertyChanged(nameof(SelectedOrder));
            }
        }

        /// <summary>
        /// Holds the full result of the last load. Searches read from it and never change it, so
        /// clearing a search can start again from these orders.
        /// </summary>
        public List<Order> Orders
        {
            get { return m_lstOrders; }
            set
            {
                m_lstOrders = value;
                RaisePropertyChanged("Orders");
            }
        }

        /// <summary>
        /// Search and load always assign a new collection instead of changing this one, so the
        /// setter's change notification is what updates the bound list.
        /// </summary>
        public ObservableCollection<Order> FilteredOrders
        {
            get { return m_lstFilteredOrders; }
            set
            {
                m_lstFilteredOrders = value;
                RaisePropertyChanged("FilteredOrders");
            }
        }

        public DateTime StartDate
        {

            get { return m_dtStartDate; }
            set
            {
                m_dtStartDate = value;
                RaisePropertyChanged("StartDate");
            }
        }

        public DateTime EndDate
        {

            get { return m_dtEndDate; }
            set
            {
                m_dtEndDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public string SearchText
        {

            get { return m_strSearchText; }
            set
            {
                m_strSearchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        Status m_sSelectedStatus = null;

        List<Status> m_lstStatusList = null;

        public Status SelectedStatus
        {
            get { return m_sSelectedStatus; }
            set
            {
                m_sSelectedStatus = value;
                RaisePropertyChanged("SelectedStatus");
            }
        }

        public List<Status> StatusList
        {
            get { return m_lstStatusList; }
            set
            {
                m_lstStatusList = value;
                RaisePropertyChanged("StatusList");
            }
        }

        #endregion

        #region Commands

        public Command<string> SearchCommand { get; }
        /// <summary>
        /// Keeps orders whose OrderID or status description contains the text, then sorts them by
        /// OrderID as strings, so "10" comes before "9". Any exception goes to ManageExceptions,
        /// and the loading screen always closes.
        /// </summary>
        private async void SearchOrders(string strSearch)
        {
            ScreenLoading("Loading...");

            try
            {
                // string.Contains is ordinal and case-sensitive, so searching "abc" does not match
                // "ABC".
                FilteredOrders = new ObservableCollection<Order>(Orders.Where(o => o.OrderID.Contains(strSearch) || o.Status.StatusDescription.Contains(strSearch)).ToList());
                FilteredOrders = new ObservableCollection<Order>(FilteredOrders.OrderBy(o => o.OrderID));
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Failed to search for orders!");
            }
            finally
            {
                ScreenFinished();
            }


        }

        public Command SelectOrderCommand { get; }
        /// <summary>
        /// Disables its own command, checks the selection, and pushes the next page with
        /// SelectedOrder as its init data.
        /// </summary>
        private async void SelectOrder()
        {
            ScreenLoading("Loading...");

            try
            {
                m_blnSelectOrderCommandCanExecute = false;
                SelectOrderCommand.ChangeCanExecute();

                using (SqlConnection oSQLConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    await oSQLConnection.OpenAsync();

                    try
                    {
                        // A missing selection throws AlertException, which the outer catch hands
                        // to ManageExceptions instead of navigating.
                        if (SelectedOrder == null)
                        { throw new AlertException("Order has not been selected!"); }

                        // Only the exact title "Order Picking" goes to picking details. Any other
                        // title, such as one passed by another caller, opens TruckPageModel.
                        if (OrderTitle == "Order Picking")
                        {
                            await CoreMethods.PushPageModel<OrderDetailPickingPageModel>(SelectedOrder, false, true);
                        }
                        else
                        {
                            await CoreMethods.PushPageModel<TruckPageModel>(SelectedOrder, false, true);
                        }
                    }
                    finally
                    {
                        oSQLConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Failed to search for orders!");
            }
            finally
            {
                // These steps run in finally, so the command is enabled again even when navigation
                // or the selection check fails.
                ScreenFinished();
                m_blnSelectOrderCommandCanExecute = true;
                SelectOrderCommand.ChangeCanExecute();
            }
        }

        #endregion

        #region Overrides

        public OrderPickingPageModel()
        {
            SearchCommand = new Command<string>(SearchOrders);

            // The command is not re-evaluated on its own, so every change to the flag must be
            // followed by ChangeCanExecute.
            SelectOrderCommand = new Command(SelectOrder, () => m_blnSelectOrderCommandCanExecute);
        }

        /// <summary>
        /// A non-null initData sets the title, and the button label becomes "Pick Order" only for
        /// the picking title. Null keeps the defaults. Statuses load before orders.
        /// </summary>
        public override async void Init(object initData)
        {
            ScreenLoading("Loading...");

            base.Init(initData);

            try
            {
                if(initData != null)
                {
                    OrderTitle = initData.ToString();

                    if(OrderTitle == "Order Picking")
                    {
                        OrderButtonLabel = "Pick Order";                        
                    }
                    else
                    {
                        OrderButtonLabel = "Load Order";                        
                    }
                }

                // Statuses come from the local SQLite database exposed by the base page model, not
                // from SQL Server.
                StatusList = await Status.GetStatus(SQLiteDatabase);

                // GetOrders only awaits inside its catch, so its load runs to completion before
                // this call returns, and it handles its own errors.
                GetOrders();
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

        /// <summary>
        /// Opens a synchronous connection, loads orders for the date range, and resets
        /// FilteredOrders to the full list, which drops any active search filter.
        /// </summary>
        public async void GetOrders()
        {

            try
            {
                using (SqlConnection oSQLConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    oSQLConnection.Open();

                    try
                    {
                        Orders = Order.GetOrders(oSQLConnection, StartDate.Date, EndDate.Date);
                        FilteredOrders = new ObservableCollection<Order>(Orders);
                    }
                    finally
                    {
                        oSQLConnection.Close();
                    }
                }              
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Unable to retieve orders!");
            }
        }

        /// <summary>
        /// Runs when a pushed page returns here. It reloads statuses and orders so changes made on
        /// that page appear, and keeps the current title and mode.
        /// </summary>
        public override async void ReverseInit(object initData)
        {
            ScreenLoading("Loading...");

            base.ReverseInit(initData);

            try
            {
                StatusList = await Status.GetStatus(SQLiteDatabase);

                GetOrders();
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Returning form load failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        #endregion
    }
}
