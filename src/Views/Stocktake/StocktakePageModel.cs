/*
 * Drives a stocktake screen for one warehouse: it loads that warehouse's locations into aisle and
 * row pickers, fetches a bag by scanned or typed ID, moves it to the picked location, or requests
 * bags for that location. Init must run first with a Warehouse, since every lookup reads the
 * location list and warehouse it stores. A scan or search goes through ProcessBag, which loads the
 * bag and moves the pickers to its current location via SetLocation. Update and RequestBagID then
 * read the pickers back to find the target location.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System.Data.SqlClient;
using ALTALIX.Models;
using ALTALIX.Controls;
using ALTALIX.Helpers;
using ALTALIX.Exceptions;
using ALTALIX.Hardware;

namespace ALTALIX.Views.Stocktake
{
    public class StocktakePageModel : BasePageModel
    {
        /// <summary>
        /// Created on first appearance and kept for the page's life; only the event subscription
        /// and Open/Close follow the view's visibility.
        /// </summary>
        private BarcodeScanner m_bsBarcodeScanner;

        /// <summary>
        /// Every location of the selected warehouse, loaded once in Init; aisles, rows and all
        /// picker-to-location lookups are derived from it.
        /// </summary>
        private List<Location> m_lstLocations = new List<Location>();
        /// <summary>
        /// Last location applied by SetLocation or resolved by RequestBagID.
        /// </summary>
        private Location m_lSelectedLocation;

        private Warehouse m_wSelectedWarehouse;

        private ObservableCollection<Location.AisleObject> m_ocAisles = new ObservableCollection<Location.AisleObject>();
        private ObservableCollection<Location.RowObject> m_ocRows = new ObservableCollection<Location.RowObject>();

        private Location.AisleObject m_aoSelectedAisle;
        private Location.RowObject m_roSelectedRow;
        private List<Status> m_lstStatusList = new List<Status>();

        private Bag m_bSelectedBag;

        /// <summary>
        /// Read by the commands' CanExecute delegates; cleared while the matching handler runs, so
        /// a second tap cannot start an overlapping call.
        /// </summary>
        private bool m_blnUpdateCommandCanExecute = true;
        private bool m_blnRequestBagIDCommandCanExecute = true;

        private void m_bsBarcodeScanner_BarcodeScanned(object sender, BarcodeScannedEventArgs e)
        {
            // Processing is posted to the main thread because it changes bound properties and
            // shows the loading screen.
            Device.BeginInvokeOnMainThread(async () => { await ProcessBarcode(e.Barcode, e.Symbology); });
        }

        public Warehouse SelectedWarehouse
        {
            get
            {
                return m_wSelectedWarehouse;
            }
            set
            {
                m_wSelectedWarehouse = value;
                RaisePropertyChanged(nameof(SelectedWarehouse));
            }
        }

        /// <summary>
        /// Rebuilt on each read from the warehouse, e.g. a warehouse named "A1" gives "Stockatake
        /// (A1)".
        /// </summary>
        public string StocktakeTitle
        {
            get
            {
                if (SelectedWarehouse != null)
                {
                    return "Stockatake (" + SelectedWarehouse.WarehouseName + ")";
                }
                else
                {
                    return "Stockatake";
                }
            }
        }

        public ObservableCollection<Location.AisleObject> Aisles
        {
            get
            {
                return m_ocAisles;
            }
            set
            {
                m_ocAisles = value;
                RaisePropertyChanged(nameof(Aisles));
            }
        }

        public Location.AisleObject SelectedAisle
        {
            get
            {
                return m_aoSelectedAisle;
            }
            set
            {
                m_aoSelectedAisle = value;
                RaisePropertyChanged(nameof(SelectedAisle));

                // Each assignment rebuilds Rows for the new aisle, so a row picked earlier refers
                // to the old list.
                LoadRows();
            }
        }

        public ObservableCollection<Location.RowObject> Rows
        {
            get
            {
                return m_ocRows;
            }
            set
            {
                m_ocRows = value;
                RaisePropertyChanged(nameof(Rows));
            }
        }

        public Location.RowObject SelectedRow
        {
            get
            {
                return m_roSelectedRow;
            }
            set
            {
                m_roSelectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
            }
        }

        public List<Status> StatusList
        {
            get
            {
                return m_lstStatusList;
            }
            set
            {
                m_lstStatusList = value;
                RaisePropertyChanged(nameof(StatusList));
            }
        }

        public Bag SelectedBag
        {
            get
            {
                return m_bSelectedBag;
            }
            set
            {
                m_bSelectedBag = value;
                RaisePropertyChanged(nameof(SelectedBag));
            }
        }

        /// <summary>
        /// Kept as text for the entry; it is parsed only when a bag request is sent.
        /// </summary>
        private string m_strBagQty = "1";
        public string BagQty
        {
            get
            {
                return m_strBagQty;
            }
            set
            {
                m_strBagQty = value;
                RaisePropertyChanged(nameof(BagQty));
            }
        }

        public Command UpdateCommand { get; }
        public Command<string> SearchCommand { get; }
        public Command RequestBagIDCommand { get; }

        public StocktakePageModel()
        {
            UpdateCommand = new Command(Update, () => m_blnUpdateCommandCanExecute);
            // A typed bag ID goes straight to ProcessBag, skipping the connection test that
            // scanned barcodes pass through.
            SearchCommand = new Command<string>(async strBagID => await ProcessBag(strBagID));
            RequestBagIDCommand = new Command(RequestBagID, () => m_blnRequestBagIDCommandCanExecute);
        }

        /// <summary>
        /// Expects a Warehouse as initData; with none, an alert is shown and no locations are
        /// loaded.
        /// </summary>
        public async override void Init(object initData)
        {
            ScreenLoading("Loading...");

            base.Init(initData);

            try
            {
                if (initData != null)
                {
                    SelectedWarehouse = (Warehouse)initData;

                    m_lstLocations = await Location.GetLocations(SQLiteDatabase, SelectedWarehouse.WarehouseID);

                    LoadAisles();

                    // The location with aisle "0" and row 0 is the starting selection; if it is
                    // absent, FirstOrDefault gives null and SetLocation leaves the pickers
                    // untouched.
                    Location lDefaultLocation = m_lstLocations.FirstOrDefault(l => l.AisleNumber == "0" && l.RowNumber == 0);

                    await SetLocation(lDefaultLocation);
                }
                else
                {
                    throw new AlertException("Warehouse has not been selected!");
                }
            }
            catch (Exception exc)
            {
                await ManageExceptions(exc, "Initial form load failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            if (m_bsBarcodeScanner == null)
            {
                m_bsBarcodeScanner = new BarcodeScanner();
            }

            // Subscribed on each appearance and unsubscribed on each disappearance, so one scan
            // raises one handler call while the view is shown.
            m_bsBarcodeScanner.BarcodeScanned += m_bsBarcodeScanner_BarcodeScanned;
            await m_bsBarcodeScanner.Open();
        }

        protected override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            if (m_bsBarcodeScanner != null)
            {
                m_bsBarcodeScanner.BarcodeScanned -= m_bsBarcodeScanner_BarcodeScanned;
                await m_bsBarcodeScanner.Close();
            }
        }

        /// <summary>
        /// Server reachability is checked before the lookup, so an unreachable server gives a
        /// connectivity alert instead of a failed query.
        /// </summary>
        private async Task ProcessBarcode(string strBarcode, BarcodeSymbology bsSymbology)
        {
            ScreenLoading("Loading...");

            try
            {
                if (!General.TestConnection(AppSettings.SQLConnectionString, 5))
                {
                    throw new AlertException("Server could not be reached – Check Wi-Fi Connectivity, and Server Availability.");
                }
                else
                {
                    // Awaited, so the loading screen stays until the lookup ends. ProcessBag does
                    // its own error handling.
                    await ProcessBag(strBarcode);
                }
            }
            catch (Exception exc)
            {
                await ManageExceptions(exc, "Processing Bag ID has failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        /// <summary>
        /// Aisle must be set before row: setting the aisle rebuilds Rows, and the row is then
        /// looked up in that new list.
        /// </summary>
        private async Task SetLocation(Location lLocation)
        {
            m_lSelectedLocation = lLocation;
            if (m_lSelectedLocation != null)
            {
                SetSelectedAisle(m_lSelectedLocation.AisleNumber);
                // Yields once so queued UI work can run between the aisle change and the row
                // selection.
                await Task.Delay(1);
                SetSelectedRow(m_lSelectedLocation.RowNumber);
            }
        }

        private void LoadAisles()
        {
            m_ocAisles.Clear();

            foreach (string strAisle in Location.GetAisles(m_lstLocations))
            {
                m_ocAisles.Add(new Location.AisleObject("Aisle " + strAisle, strAisle));
            }
        }

        private void LoadRows()
        {
            m_ocRows.Clear();

            // Reads the aisle just stored by the SelectedAisle setter and dereferences it, so that
            // aisle must not be null.
            foreach (int intRow in Location.GetRows(m_lstLocations, m_aoSelectedAisle.Value))
            {
                m_ocRows.Add(new Location.RowObject("Row " + intRow.ToString(), intRow));
            }
        }

        private void SetSelectedAisle(string strAisle)
        {
            // If no aisle has this value, SelectedAisle keeps its old value and Rows is not
            // rebuilt, so the following row search runs over the old aisle's rows.
            foreach (Location.AisleObject ao in m_ocAisles)
            {
                if (ao.Value == strAisle)
                {
                    SelectedAisle = ao;
                    break;
                }
            }
        }

        private void SetSelectedRow(int intRow)
        {
            foreach (Location.RowObject ro in m_ocRows)
            {
                if (ro.Value == intRow)
                {
                    SelectedRow = ro;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the selected bag to the location named by the aisle and row pickers, not to
        /// m_lSelectedLocation.
        /// </summary>
        private async void Update()
        {
            ScreenLoading("Loading...");

            try
            {
                m_blnUpdateCommandCanExecute = false;
                UpdateCommand.ChangeCanExecute();

                if (SelectedBag == null)
                {
                    throw new AlertException("Bag has not been selected!");
                }
                else
                {
                    // Reads both pickers directly, so a missing aisle or row throws here and is
                    // reported through ManageExceptions like the alerts.
                    Location lSelectedLocation = m_lstLocations.FirstOrDefault(l => l.AisleNumber == SelectedAisle.Value && l.RowNumber == SelectedRow.Value);

                    if (lSelectedLocation == null)
                    {
                        throw new AlertException("Location not found!");
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(AppSettings.SQLConnectionString))
                        {
                            sqlConnection.Open();
                            // The bag returned by the update replaces SelectedBag, so bound fields
                            // show the stored state after the move.
                            SelectedBag = Bag.UpdateLocation(sqlConnection, SelectedBag.BagID, lSelectedLocation.LocationID);
                            sqlConnection.Close();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                await ManageExceptions(exc, "Unable to update data!");
            }
            finally
            {
                ScreenFinished();
                // Re-enabled in finally so the button comes back after success and after every
                // failure alike.
                m_blnUpdateCommandCanExecute = true;
                UpdateCommand.ChangeCanExecute();
            }
        }

        private async Task ProcessBag(string strBagID)
        {
            ScreenLoading("Loading...");

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    // The connection is opened before the warehouse check, so a warehouse problem
                    // is only reported once the server has answered.
                    await sqlConnection.OpenAsync();

                    if (SelectedWarehouse == null)
                    {
                        throw new AlertException("Warehouse has not been selected!");
                    }
                    else
                    {
                        // Assigned before the null check, so a failed lookup clears the previously
                        // selected bag and Update then refuses until a bag is found.
                        SelectedBag = Bag.GetBagByBagID(sqlConnection, strBagID, SelectedWarehouse.WarehouseID);
                        
                        if (SelectedBag == null)
                        {
                            throw new AlertException("Bag ID (" + strBagID + ") not found - Check System Bag Data!");
                        }
                        else
                        {
                            // Moves the pickers to where the bag is recorded, ready for the user
                            // to pick a new place and call Update.
                            await SetLocation(SelectedBag.Location);
                        }
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception exc)
            {
                await ManageExceptions(exc, "Unable to retrieve data!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        private async void RequestBagID()
        {
            ScreenLoading("Loading...");

            try
            {
                m_blnRequestBagIDCommandCanExecute = false;
                RequestBagIDCommand.ChangeCanExecute();

                using (SqlConnection sqlConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    await sqlConnection.OpenAsync();

                    // The request goes to the location the aisle and row pickers show; with no row
                    // picked there is none.
                    m_lSelectedLocation = m_lstLocations.FirstOrDefault(l => l.AisleNumber == SelectedAisle?.Value && l.RowNumber == SelectedRow?.Value);
                    if (m_lSelectedLocation == null)
                    {
                        throw new AlertException("Location not selected!");
                    }
                    else
                    {
                        // Zero, negative and unreadable quantities are forced to 1, e.g. "0" and
                        // "-3" both send 1.
                        int intQty = Converters.ConvertToInteger(BagQty);
                        if (intQty < 1)
                        {
                            intQty = 1;
                        }

                        // A negative result is treated as failure; zero and above count as sent.
                        if (Location.BagRequest(sqlConnection, m_lSelectedLocation.LocationID, intQty) < 0)
                        {
                            throw new AlertException("Bag Request failed!");
                        }
                        else
                        {
                            await CoreMethods.DisplayAlert("Bag Request", "Bag Request sent!", "Ok");
                        }
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception exc)
            {
                await ManageExceptions(exc, "Unable to update data!");
            }
            finally
            {
                ScreenFinished();
                // Cleared at the start and restored here, so at most one bag request runs at a
                // time.
                m_blnRequestBagIDCommandCanExecute = true;
                RequestBagIDCommand.ChangeCanExecute();
            }
        }
    }
}
