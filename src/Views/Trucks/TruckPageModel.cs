/*
 * Backs a page where the user enters a truck plate and a trailer plate, looks each one up in SQL
 * Server, inserts it when not found, and then opens a loading detail page with the chosen order
 * and truck. Init stores the Order handed over by the previous page. AddPlateNo fills
 * SelectedTruck and SelectedTrailer over one connection, and SelectPlateNo needs SelectedTruck to
 * be set first. Each command disables itself while it runs and re-enables itself in a finally
 * block, so a second tap cannot start an overlapping run.
 */
using ALTALIX.Exceptions;
using ALTALIX.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Timers;
using Xamarin.Forms;

namespace ALTALIX.Views.Trucks
{
    public class TruckPageModel : BasePageModel
    {
        #region Fields
        /// <summary>
        /// The setter raises PropertyChanged, so a bound list refreshes when the whole collection
        /// is replaced, as GetTrucks does.
        /// </summary>
        private ObservableCollection<Truck> m_ocTrucks = new ObservableCollection<Truck>();

        private string m_strPlateNo = string.Empty;
        private string m_strTrailerPlateNo = string.Empty;

        /// <summary>
        /// Set only by Init. It stays null when Init receives null, and it is forwarded as-is to
        /// the loading page.
        /// </summary>
        private Order m_oSelectedOrder;
        private Truck m_tSelectedTruck;
        private Trailer m_tSelectedTrailer;

        /// <summary>
        /// Read by the canExecute lambdas. A change only reaches bound controls after
        /// ChangeCanExecute is called.
        /// </summary>
        private Boolean m_blnAddPlateNoCommandCanExecute = true;
        private Boolean m_blnSelectPlateNoCommandCanExecute = true;
        #endregion Fields

        #region Properties
        public ObservableCollection<Truck> Trucks
        {
            get
            {
                return this.m_ocTrucks;
            }
            set
            {
                this.m_ocTrucks = value;
                RaisePropertyChanged("Trucks");
            }
        }

        public Truck SelectedTruck
        {
            get
            {
                return this.m_tSelectedTruck;
            }
            set
            {
                this.m_tSelectedTruck = value;
                RaisePropertyChanged("SelectedTruck");
            }
        }

        public Trailer SelectedTrailer
        {
            get
            {
                return this.m_tSelectedTrailer;
            }
            set
            {
                this.m_tSelectedTrailer = value;
                RaisePropertyChanged("SelectedTrailer");
            }
        }

        public string PlateNo
        {
            get
            {
                return this.m_strPlateNo;
            }
            set
            {
                this.m_strPlateNo = value;
                RaisePropertyChanged("PlateNo");
            }
        }

        public string TrailerPlateNo
        {
            get
            {
                return this.m_strTrailerPlateNo;
            }
            set
            {
                this.m_strTrailerPlateNo = value;
                RaisePropertyChanged("TrailerPlateNo");
            }
        }
        #endregion Properties

        #region Commands

        public Command AddPlateNoCommand { get; }
        /// <summary>
        /// This is async void, so every exception is caught inside. Nothing escapes to the caller.
        /// </summary>
        private async void AddPlateNo()
        {
            ScreenLoading("Loading...");
            // Clearing the flag and then calling ChangeCanExecute makes bound buttons re-query and
            // disable until the finally block restores them.
            m_blnAddPlateNoCommandCanExecute = false;
            this.AddPlateNoCommand.ChangeCanExecute();

            try
            {
                using (var connection = new SqlConnection(Helpers.AppSettings.SQLConnectionString))
                {
                    await connection.OpenAsync();

                    try
                    {
                        // The plate is checked after the connection opens. A blank plate throws
                        // AlertException, which the outer catch handles.
                        if (string.IsNullOrWhiteSpace(this.PlateNo))
                        { throw new AlertException("Plate No is invalid!"); }

                        // GetTruck gives null for an unknown plate, so a new plate is inserted and
                        // the inserted truck becomes the selection.
                        this.SelectedTruck = Truck.GetTruck(scConnection: connection, strPlateNo: this.PlateNo);

                        if (this.SelectedTruck == null)
                        {
                            this.SelectedTruck = Truck.Insert(scConnection: connection, strPlateNo: this.PlateNo);
                            if (this.SelectedTruck == null)
                            { throw new AlertException("Unable to insert Plate No!"); }
                        }

                        // The trailer plate is checked only after the truck step. A blank trailer
                        // plate still leaves a newly inserted truck in place.
                        if (string.IsNullOrWhiteSpace(this.TrailerPlateNo))
                        { throw new AlertException("Trailer Plate No is invalid!"); }

                        this.SelectedTrailer = Trailer.GetTrailer(scConnection: connection, strPlateNo: this.TrailerPlateNo);

                        // GetTrailer answers an empty trailer, not null, for an unknown plate.
                        if (this.SelectedTrailer == null || this.SelectedTrailer.TrailerID == Guid.Empty)
                        {
                            // The new trailer is linked to SelectedTruck.TruckID, so the truck
                            // must be resolved before this step.
                            this.SelectedTrailer = Trailer.Insert(scConnection: connection, strPlateNo: this.TrailerPlateNo, gTruckID: this.SelectedTruck.TruckID);
                            if (this.SelectedTrailer == null)
                            { throw new AlertException("Unable to insert Plate No!"); }
                        }
                        await CoreMethods.DisplayAlert("Plate No", "Plate No's added!", "Ok");
                    }
                    finally
                    {
                        // Closes the connection explicitly before the using block disposes it,
                        // including when validation throws.
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Receives AlertException and database errors alike, with this text as the
                // fallback message.
                await ManageExceptions(ex, "Unable to add plate no!");
            }
            finally
            {
                // This always runs, so the loading screen is dismissed and the command is
                // re-enabled even after a failure.
                ScreenFinished();
                m_blnAddPlateNoCommandCanExecute = true;
                this.AddPlateNoCommand.ChangeCanExecute();
            }
        }

        public Command SelectPlateNoCommand { get; }
        private async void SelectPlateNo()
        {
            ScreenLoading("Loading...");
            m_blnSelectPlateNoCommandCanExecute = false;
            this.SelectPlateNoCommand.ChangeCanExecute();

            try
            {
                if (this.SelectedTruck == null)
                { throw new AlertException("Plate No not selected!"); }

                // The keys "Order" and "Truck" are what the loading detail page receives as init
                // data. "Order" may be null if Init got no order.
                Dictionary<string, Object> data = new Dictionary<string, object>
                {
                    { "Order", m_oSelectedOrder },
                    { "Truck", this.SelectedTruck}
                };

                // Opens the page modally without animation. The awaited push completes before the
                // finally block re-enables the command.
                await CoreMethods.PushPageModel<Loading.LoadingDetailPageModel>(initData: data, animate: false, modal: true);
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Unable to select Plate No!");
            }
            finally
            {
                ScreenFinished();
                m_blnSelectPlateNoCommandCanExecute = true;
                this.SelectPlateNoCommand.ChangeCanExecute();
            }
        }
        #endregion Commands

        #region Constructor
        /// <summary>
        /// Both commands start enabled because their flags are initialised to true.
        /// </summary>
        public TruckPageModel()
        {
            //Command Intializations
            this.AddPlateNoCommand = new Command(
                         execute: () => AddPlateNo(),
                         canExecute: () => this.m_blnAddPlateNoCommandCanExecute);

            this.SelectPlateNoCommand = new Command(
                         execute: () => SelectPlateNo(),
                         canExecute: () => this.m_blnSelectPlateNoCommandCanExecute);
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// The cast throws InvalidCastException when initData is not an Order. That exception is
        /// caught and reported, and the order stays null.
        /// </summary>
        public async override void Init(object initData)
        {
            ScreenLoading("Loading...");

            base.Init(initData);

            try
            {
                if (initData != null)
                {
                    m_oSelectedOrder = (Order)initData;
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

        /// <summary>
        /// Replaces the whole collection through the Trucks setter, so bindings are notified once.
        /// </summary>
        private void GetTrucks(SqlConnection scConnection) { this.Trucks = new ObservableCollection<Truck>(Truck.GetTrucks(scConnection)); }
        #endregion Methods
    }
}
