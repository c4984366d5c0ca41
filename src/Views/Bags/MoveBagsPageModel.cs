/*
 * Drives a screen that moves one scanned or searched bag to a new aisle and row inside the
 * selected warehouse. Init takes the Warehouse passed in, loads its locations from the local
 * SQLite database and fills the aisle list; choosing an aisle rebuilds the row list. A scan or
 * SearchCommand looks the bag up over SQL Server and points the aisle and row pickers at its
 * current location. UpdateCommand writes the location matching the chosen aisle and row back to
 * the bag and adds the bag to BagsMoved. The barcode scanner is hooked up while the view shows and
 * released when it disappears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FreshMvvm;
using ALTALIX.Helpers;
using ALTALIX.Exceptions;
using ALTALIX.Hardware;
using ALTALIX.Models;

namespace ALTALIX.Views.Bags
{
    public class MoveBagsPageModel : BasePageModel
    {
        #region Instance Variables

        /// <summary>
        /// Locations of the selected warehouse, loaded once in Init. The aisles, the rows and the
        /// target location for Update are all derived from this list.
        /// </summary>
        private List<Location> m_lstLocations = new List<Location>();

        private ObservableCollection<Location.AisleObject> m_ocAisles = new ObservableCollection<Location.AisleObject>();
        private ObservableCollection<Location.RowObject> m_ocRows = new ObservableCollection<Location.RowObject>();

        private List<Status> m_lstStatusList = new List<Status>();

        private BarcodeScanner m_bsBarcodeScanner;

        private Warehouse m_wSelectedWarehouse;

        private Location.AisleObject m_aoSelectedAisle;
        private Location.RowObject m_roSelectedRow;

        private Bag m_bSelectedBag;
        private ObservableCollection<Bag> m_ocBagsMoved = new ObservableCollection<Bag>();

        /// <summary>
        /// Backs the CanExecute of UpdateCommand. Update clears it while running so a second tap
        /// cannot start an overlapping update.
        /// </summary>
        private bool m_blnUpdateCommandCanExecute = true;

        #endregion

        #region Page Functions

        public MoveBagsPageModel()
        {
            // SearchCommand hands the typed text straight to ProcessBag, so unlike a scan it skips
            // the connectivity test in ProcessBarcode.
            UpdateCommand = new Command(Update, () => m_blnUpdateCommandCanExecute);
            SearchCommand = new Command<string>(async strBagID => await ProcessBag(strBagID));
        }

        /// <summary>
        /// Expects a Warehouse as initData. A null value raises an AlertException and a value of
        /// another type fails the cast; both reach ManageExceptions, and ScreenFinished runs in
        /// every case.
        /// </summary>
        public override async void Init(object initData)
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

                    // Selecting the first aisle runs LoadRows through the SelectedAisle setter, so
                    // the row list is filled before use. With no locations, both lists stay empty.
                    if (Aisles.Count > 0)
                    {
                        SelectedAisle = Aisles[0];
                    }
                }
                else
                {
                    throw new AlertException("Warehouse has not been selected!");
                }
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

        #region Barcode Scanner Events

        void m_bsBarcodeScanner_BarcodeScanned(object sender, BarcodeScannedEventArgs e)
        {
            // Scanner events are moved onto the main thread because ProcessBarcode sets bound
            // properties.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.ProcessBarcode(e.Barcode, e.Symbology);
            });
        }

        #endregion

        #region Public Properties

        public Warehouse SelectedWarehouse
        {
            get { return m_wSelectedWarehouse; }
            set
            {
                m_wSelectedWarehouse = value;

                RaisePropertyChanged("SelectedWarehouse");
            }
        }

        /// <summary>
        /// Computed from SelectedWarehouse. It falls back to the plain title when no warehouse is
        /// set.
        /// </summary>
        public string MoveBagsTitle
        {
            get
            {
                if (SelectedWarehouse != null)
                {
                    return "Move Bags (" + SelectedWarehouse.WarehouseName + ")";
                }
                else
                {
                    return "Move Bags";
                }
            }
        }

        public ObservableCollection<Location.AisleObject> Aisles
        {
            get { return m_ocAisles; }
            set
            {
                m_ocAisles = value;

                RaisePropertyChanged("Aisles");
            }
        }
        /// <summary>
        /// Setting an aisle clears and refills Rows for that aisle, so a row has to be chosen after
        /// the aisle.
        /// </summary>
        public Location.AisleObject SelectedAisle
        {
            get { return m_aoSelectedAisle; }
            set
            {
                m_aoSelectedAisle = value;

                RaisePropertyChanged("SelectedAisle");

                LoadRows();
            }
        }

        public ObservableCollection<Location.RowObject> Rows
        {
            get { return m_ocRows; }
            set
            {
                m_ocRows = value;

                RaisePropertyChanged("Rows");
            }
        }
        public Location.RowObject SelectedRow
        {
            get { return m_roSelectedRow; }
            set
            {
                m_roSelectedRow = value;

                RaisePropertyChanged("SelectedRow");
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

        public Bag SelectedBag
        {
            get { return m_bSelectedBag; }
            set
            {
                m_bSelectedBag = value;

                RaisePropertyChanged("SelectedBag");
            }
        }

        public ObservableCollection<Bag> BagsMoved
        {
            get { return m_ocBagsMoved; }
            set
            {
                m_ocBagsMoved = value;
                RaisePropertyChanged("BagsMoved");
            }
        }

        #endregion

        #region Private Functions

        private async Task ProcessBarcode(string strBarcode, BarcodeSymbology bsSymbology)
        {
            this.ScreenLoading("Loading...");

            try
            {
                // A scan fails fast with a readable alert when the server cannot be reached,
                // before any lookup is tried.
                if (General.TestConnection(AppSettings.SQLConnectionString, 5, false) == false)
                {
                    throw new AlertException("Server could not be reached – Check Wi-Fi Connectivity, and Server Availability.");
                }

                // Awaited, so ScreenFinished below runs once the lookup ends.
                await ProcessBag(strBarcode);
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Processing barcode has failed!");
            }
            finally
            {
                this.ScreenFinished();
            }
        }

        /// <summary>
        /// Points the pickers at the bag's stored location. A bag without one leaves the pickers
        /// unchanged.
        /// </summary>
        private async Task SetLocation(Location lLocation)
        {
            if (lLocation != null)
            {
                // The aisle is set first because its setter rebuilds Rows; only after that can
                // SetSelectedRow find the matching row. The one-millisecond await sits between the
                // two steps.
                SetSelectedAisle(lLocation.AisleNumber);

                await Task.Delay(1);

                SetSelectedRow(lLocation.RowNumber);
            }
        }

        private async Task ProcessBag(string strBagID)
        {
            ScreenLoading("Loading...");

            try
            {
                using (SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    await scConnection.OpenAsync();

                    if (SelectedWarehouse == null)
                    {
                        throw new AlertException("Warehouse has not been selected!");
                    }

                    // The lookup is limited to this warehouse, so a bag stored elsewhere is
                    // reported as not found.
                    SelectedBag = Bag.GetBagByBagID(scConnection, strBagID, SelectedWarehouse.WarehouseID);

                    if (SelectedBag == null)
                    {
                        throw new AlertException("Bag ID (" + strBagID + ") not found - Check System Bag Data!");
                    }

                    await SetLocation(SelectedBag.Location);

                    scConnection.Close();
                }
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Processing bag has failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        /// <summary>
        /// Adds one aisle entry per value from Location.GetAisles, labelled with 'Aisle ' plus the
        /// value, so value 3 shows as 'Aisle 3'.
        /// </summary>
        private void LoadAisles()
        {
            m_ocAisles.Clear();

            foreach (String strAisle in Location.GetAisles(m_lstLocations))
            {
                m_ocAisles.Add(new Location.AisleObject("Aisle " + strAisle, strAisle));
            }
        }

        private void LoadRows()
        {
            m_ocRows.Clear();

            // Rows come from the locations in the current aisle. Each entry shows 'Row n' and
            // keeps n as its value for matching.
            foreach (int intRow in Location.GetRows(m_lstLocations, m_aoSelectedAisle.Value))
            {
                m_ocRows.Add(new Location.RowObject("Row " + intRow.ToString(), intRow));
            }
        }

        /// <summary>
        /// Matches by value. With no match, SelectedAisle and Rows stay as they were.
        /// </summary>
        private void SetSelectedAisle(string strAisle)
        {
            foreach (Location.AisleObject ao in m_ocAisles)
            {
                if (ao.Value == strAisle)
                {
                    this.SelectedAisle = ao;

                    break;
                }
            }
        }

        /// <summary>
        /// Matches by value. With no match, SelectedRow stays as it was.
        /// </summary>
        private void SetSelectedRow(int intRow)
        {
            foreach (Location.RowObject ro in m_ocRows)
            {
                if (ro.Value == intRow)
                {
                    this.SelectedRow = ro;

                    break;
                }
            }
        }

        #endregion

        #region Commands
        public Command UpdateCommand { get; }
        /// <summary>
        /// Moves SelectedBag to the location that has both the chosen aisle and the chosen row. If
        /// either picker is empty, the null-conditional comparisons fail, no location matches, and
        /// the user sees 'Location not found!'.
        /// </summary>
        private async void Update()
        {
            ScreenLoading("Loading...");

            m_blnUpdateCommandCanExecute = false;
            UpdateCommand.ChangeCanExecute();

            try
            {
                if (SelectedBag == null)
                {
                    throw new AlertException("Bag has not been selected!");
                }

                Location l = m_lstLocations.FirstOrDefault(loc => loc.AisleNumber == SelectedAisle?.Value && loc.RowNumber == SelectedRow?.Value);

                if (l == null)
                {
                    throw new AlertException("Location not found!");
                }

                using (SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString))
                {
                    await scConnection.OpenAsync();

                    // UpdateLocation also marks the bag's status as complete and returns the
                    // re-read bag, which replaces SelectedBag. The newest moves go to the top of
                    // BagsMoved.
                    SelectedBag = Bag.UpdateLocation(scConnection, SelectedBag.BagID, l.LocationID);
                    BagsMoved.Insert(0, SelectedBag);

                    await this.CoreMethods.DisplayAlert("Alert", "Bag Moved!", "Ok");

                    scConnection.Close();
                }
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Unable to update data!");
            }
            finally
            {
                // Re-enabling the command in finally restores the button after failures as well as
                // after successes.
                ScreenFinished();

                m_blnUpdateCommandCanExecute = true;
                UpdateCommand.ChangeCanExecute();
            }
        }

        public Command<string> SearchCommand { get; }
        #endregion

        #region Page Model Events
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            // The scanner is created once and reused across appearances.
            if (m_bsBarcodeScanner == null) { m_bsBarcodeScanner = new BarcodeScanner(); }

            // Subscribing here and unsubscribing in ViewIsDisappearing keeps one handler per
            // visible period, so a page shown twice does not process each scan twice.
            m_bsBarcodeScanner.BarcodeScanned += m_bsBarcodeScanner_BarcodeScanned;

            await m_bsBarcodeScanner.Open();
        }

        protected async override void ViewIsDisappearing(object sender, EventArgs e)
        {
            if (m_bsBarcodeScanner != null)
            {
                m_bsBarcodeScanner.BarcodeScanned -= m_bsBarcodeScanner_BarcodeScanned;

                await m_bsBarcodeScanner.Close();
            }
        }
        #endregion
    }
}
