/*
 * Builds a list of samples from barcode scans and then marks every listed sample with a submitted
 * state in the server database. While the view is showing, scan events are moved to the UI thread.
 * Each scan is checked for server reachability, looked up with Sample.GetSample and inserted at
 * the top of Samples unless its SampleGuid is already there. Remove and Submit ask the user to
 * confirm, disable their own command while they run and re-enable it afterwards. Submit depends on
 * Init having loaded the submitted state, and SampleCount is reset to Samples.Count after each
 * change to the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Hardware;
using ALTALIX.Models;

namespace ALTALIX.Views.Samples
{
    public class SampleSubmissionPageModel: BasePageModel
    {
        /// <summary>
        /// The SampleStateDescription of the state given to submitted samples.
        /// </summary>
        private const string SUBMITTED_STATE = "Submitted";

        /// <summary>
        /// Created on the first appearance and reused after that, so the same instance is opened
        /// and closed each time the view appears and disappears.
        /// </summary>
        private BarcodeScanner m_bsBarcodeScanner = null;

        /// <summary>
        /// Holds the newest scan at index 0; ProcessSample never adds a second sample with the same
        /// SampleGuid.
        /// </summary>
        private ObservableCollection<Sample> m_ocSamples = new ObservableCollection<Sample>();

        /// <summary>
        /// m_ssProcessState is filled by Init; if that lookup failed or returned nothing, Submit
        /// raises an alert instead of updating any rows.
        /// </summary>
        private SampleState m_ssProcessState, m_ssStockState;

        /// <summary>
        /// Written both by the view's selection binding and by every scan; Remove removes whatever
        /// sample this holds at the time.
        /// </summary>
        private Sample m_sSelectedSample;

        /// <summary>
        /// Kept equal to Samples.Count after each add, remove and clear so that bound count labels
        /// refresh.
        /// </summary>
        private int m_intSampleCount;

        private Bag m_bSelectedBag;

        /// <summary>
        /// Each flag is read by its command's CanExecute; a handler sets its flag to false while it
        /// runs, so repeated taps cannot start a second run.
        /// </summary>
        private bool m_blnRemoveCommandCanExecute = true, m_blnSubmitCommandCanExecute = true;

        #region Event Handlers
        /// <summary>
        /// Returns at once; the lookup runs later on the main thread, so several quick scans are
        /// each processed in their own queued callback.
        /// </summary>
        private void m_bsBarcodeScanner_BarcodeScanned(object sender, BarcodeScannedEventArgs e)
        {
            //***
            //The following is required to execute "DisplayAlert" from a barcode scan event - MUST call from main UI thread
            //***
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ProcessBarcode(e.Barcode, e.Symbology);
            });
        }
        #endregion

        public Sample SelectedSample
        {
            get
            {
                return this.m_sSelectedSample;
            }
            set
            {
                this.m_sSelectedSample = value;

                // The string must match the property name exactly, or bound controls will not
                // refresh.
                base.RaisePropertyChanged("SelectedSample");
            }
        }

        public ObservableCollection<Sample> Samples
        {
            get
            {
                return this.m_ocSamples;
            }
            set
            {
                this.m_ocSamples = value;

                base.RaisePropertyChanged("Samples");
            }
        }

        public int SampleCount
        {
            get
            {
                return this.m_intSampleCount;
            }
            set
            {
                this.m_intSampleCount = value;

                base.RaisePropertyChanged("SampleCount");
            }
        }

        public Bag SelectedBag
        {
            get
            {
                return this.m_bSelectedBag;
            }
            set
            {
                this.m_bSelectedBag = value;

                base.RaisePropertyChanged("SelectedBag");
            }
        }

        /// <summary>
        /// Each command's CanExecute only reads its flag, so every change to a flag must be
        /// followed by ChangeCanExecute before the button state updates.
        /// </summary>
        public SampleSubmissionPageModel()
        {
            this.RemoveCommand = new Command(Remove, () => { return this.m_blnRemoveCommandCanExecute; });
            this.SubmitCommand = new Command(Submit, () => { return this.m_blnSubmitCommandCanExecute; });
        }

        /// <summary>
        /// Init brackets base initialisation with the loading screen; ScreenFinished sits in
        /// finally so the screen is always dismissed. It loads the state that Submit gives the
        /// samples from the local SampleState table.
        /// </summary>
        public override async void Init(object initData)
        {
            base.ScreenLoading();

            base.Init(initData);

            try
            {
                this.m_ssProcessState = await SampleState.GetSampleState(SQLiteDatabase, SUBMITTED_STATE);
            }
            catch (Exception ex)
            {
                await base.ManageExceptions(ex, "Initial form load failed!");
            }
            finally
            {
                base.ScreenFinished();
            }
        }

        public Command RemoveCommand
        {
            get;
        }
        /// <summary>
        /// Runs only after the user answers "Yes". Any exception, including the AlertException for
        /// no selection, goes to ManageExceptions, and the finally block re-enables the command.
        /// </summary>
        private async void Remove()
        {
            base.ScreenLoading();

            try
            {
                this.m_blnRemoveCommandCanExecute = false;
                this.RemoveCommand.ChangeCanExecute();

                if (await CoreMethods.DisplayAlert("Remove Sample", "Are you sure you wish to remove?", "Yes", "No"))
                {
                    using (SqlConnection cnn = new SqlConnection(AppSettings.SQLConnectionString))
                    {
                        await cnn.OpenAsync();

                        try
                        {
                            // The selection is checked only after the user has confirmed and the
                            // connection is open.
                            if (this.SelectedSample == null)
                            {
                                throw new AlertException("Sample has not been selected!");
                            }

                            this.Samples.Remove(this.SelectedSample);
                            // Recomputed from the collection, so the count stays correct even when
                            // the selected sample was not found in the list.
                            this.SampleCount = this.Samples.Count;
                        }
                        finally
                        {
                            cnn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await base.ManageExceptions(ex, "Failed to remove sample!");
            }
            finally
            {
                base.ScreenFinished();

                this.m_blnRemoveCommandCanExecute = true;
                this.RemoveCommand.ChangeCanExecute();
            }
        }

        public Command SubmitCommand
        {
            get;
        }
        /// <summary>
        /// Runs only after the user confirms. It writes the loaded submitted state against every
        /// listed sample and then clears the list; any failure is reported and the list is left as
        /// it was.
        /// </summary>
        private async void Submit()
        {
            base.ScreenLoading();

            try
            {
                this.m_blnSubmitCommandCanExecute = false;
                this.SubmitCommand.ChangeCanExecute();

                if (await CoreMethods.DisplayAlert("Submit", "Are you sure you wish to submit?", "Yes", "No"))
                {
                    using (SqlConnection cnn = new SqlConnection(AppSettings.SQLConnectionString))
                    {
                        await cnn.OpenAsync();

                        try
                        {
                            if (this.m_ssProcessState == null)
                            {
                                throw new AlertException("Submitted sample state is not found!");
                            }

                            // Each sample is updated by its SampleGuid over the one open
                            // connection. If an update throws, the loop stops before Clear, so the
                            // samples stay on screen.
                            foreach (Sample sSample in this.Samples)
                            {
                                Sample.UpdateState(cnn, sSample.SampleGuid, this.m_ssProcessState.SampleStateID);
                            }

                            // Runs only after every update call has returned, then resets the
                            // count to 0 and shows the confirmation.
                            this.Samples.Clear();
                            this.SampleCount = this.Samples.Count;
                            await CoreMethods.DisplayAlert("Submit", "Samples have been submitted!", "Ok");
                        }
                        finally
                        {
                            cnn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await base.ManageExceptions(ex, "Failed to submit!");
            }
            finally
            {
                base.ScreenFinished();

                this.m_blnSubmitCommandCanExecute = true;
                this.SubmitCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// The symbology is accepted but not used, and the barcode text is passed on unchanged as
        /// the sample ID.
        /// </summary>
        private async Task ProcessBarcode(string strBarcode, BarcodeSymbology bsSymbology)
        {
            //Loading Screen Should Already Exist
            base.ScreenLoading("Loading...");

            try
            {
                //Check Connectivity
                if (!General.TestConnection(AppSettings.SQLConnectionString))
                {
                    // The connection test comes first, so an unreachable server produces this
                    // specific alert instead of a connection error from OpenAsync.
                    throw new AlertException("Server could not be reached – Check Wi-Fi Connectivity, and Server Availability.");
                }

                await ProcessSample(strBarcode);
            }
            catch (Exception ex)
            {
                //Manage Exception (Soft/Hard) and Re-Initialise Page If Necessary
                await base.ManageExceptions(ex, "Processing barcode has failed!");
            }
            finally
            {
                //Loading Screen Should Exist
                base.ScreenFinished();
            }
        }

        /// <summary>
        /// Looks up the scanned ID and adds the sample to the list. It throws AlertException for an
        /// unknown ID or a repeat scan, and ProcessBarcode turns that into an alert.
        /// </summary>
        private async Task ProcessSample(string strSampleID)
        {
            using (SqlConnection cnn = new SqlConnection(AppSettings.SQLConnectionString))
            {
                await cnn.OpenAsync();

                try
                {
                    // SelectedSample is assigned before validation, so it is null after a failed
                    // lookup and points at the scanned sample even when the duplicate check
                    // rejects it.
                    this.SelectedSample = Sample.GetSample(cnn, strSampleID);

                    if (this.SelectedSample == null)
                    {
                        throw new AlertException(string.Format("Sample ID: ({0}) - Check System Sample Data.", strSampleID));
                    }
                    else
                    {
                        //***
                        //Check To See If Sample Has Already Been Scanned
                        //***
                        if (this.Samples.FirstOrDefault(s => s.SampleGuid == SelectedSample.SampleGuid) == null)
                        {
                            //***
                            //Add Sample To The Collection
                            //***
                            this.Samples.Insert(0, this.SelectedSample);
                        }
                        else
                        {
                            // Duplicates are matched by SampleGuid, not by object reference. For
                            // example, scanning the same label twice returns the same SampleGuid,
                            // so the second scan gives this alert and leaves the list and count
                            // unchanged.
                            throw new AlertException(string.Format("Sample ID: ({0}) - Has already been scanned!", strSampleID));
                        }

                        // Reached only when a sample was inserted, because both failure paths
                        // throw before this line.
                        this.SampleCount = this.Samples.Count;
                    }
                }
                finally
                {
                    cnn.Close();
                }
            }
        }

        /// <summary>
        /// Attaches the handler on every appearance, so it relies on ViewIsDisappearing detaching
        /// it; otherwise one scan would be processed once per attachment.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            //***
            //Create Scanner If Needs Be
            //***
            if (this.m_bsBarcodeScanner == null)
            {
                this.m_bsBarcodeScanner = new BarcodeScanner();
            }

            //***
            //Attach Scan Handler
            //***
            this.m_bsBarcodeScanner.BarcodeScanned += m_bsBarcodeScanner_BarcodeScanned;

            //***
            //Open Scanner Connection
            //***
            await this.m_bsBarcodeScanner.Open();
        }

        /// <summary>
        /// Detaches the handler and closes the scanner but keeps the instance, so the next
        /// appearance reopens the same scanner.
        /// </summary>
        protected override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            if (this.m_bsBarcodeScanner != null)
            {
                //***
                //Detach Scan Handler
                //***
                this.m_bsBarcodeScanner.BarcodeScanned -= m_bsBarcodeScanner_BarcodeScanned;

                //***
                //Close Scanner Connection
                //***
                await this.m_bsBarcodeScanner.Close();
            }
        }
    }
}
