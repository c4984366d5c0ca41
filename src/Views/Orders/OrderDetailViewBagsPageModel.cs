/*
 * Backs a page that lists the bags scanned against one order detail and lets the user remove
 * ticked bags from it. Init receives the order detail and loads its scanned bags from SQL Server
 * into ScannedBags. Delete sends the ticked bags' GUIDs to Bag.UnPick and lowers the detail's
 * PickedQty, and Back hands the same detail to the previous page model. Each database call opens
 * its own connection and closes it in a finally block, and each async entry point is wrapped in
 * ScreenLoading and ScreenFinished.
 */
using ALTALIX.Exceptions;
using ALTALIX.Models;
using ALTALIX.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.Data.SqlClient;

namespace ALTALIX.Views.Orders
{
    public class OrderDetailViewBagsPageModel : BasePageModel
    {
        private OrderDetail m_odSelectedOrderDetail;
        private ObservableCollection<Bag> m_ocScannedBags = new ObservableCollection<Bag>();
        private Bag m_sbSelectedScannedBag;
        private bool m_blnDeleteCommandCanExecute = true;

        public OrderDetail SelectedOrderDetail
        {
            get { return m_odSelectedOrderDetail; }
            set
            {
                m_odSelectedOrderDetail = value;
                RaisePropertyChanged(nameof(SelectedOrderDetail));
            }
        }

        public ObservableCollection<Bag> ScannedBags
        {
            get { return m_ocScannedBags; }
            set
            {
                m_ocScannedBags = value;
                RaisePropertyChanged(nameof(ScannedBags));
            }
        }

        public Bag SelectedScannedBag
        {
            get { return m_sbSelectedScannedBag; }
            set
            {
                m_sbSelectedScannedBag = value;
                RaisePropertyChanged(nameof(SelectedScannedBag));
            }
        }

        public Command DeleteCommand { get; }

        public OrderDetailViewBagsPageModel() : base()
        {
            // The command runs Delete only while the flag is true.
            DeleteCommand = new Command(Delete, () => m_blnDeleteCommandCanExecute);
        }

        /// <summary>
        /// Validation failures are raised as AlertException, so the catch below hands them, like
        /// database errors, to ManageExceptions; the outer finally ends the loading screen on every
        /// path.
        /// </summary>
        private async void Delete()
        {
            ScreenLoading();

            try
            {
                if (SelectedOrderDetail == null)
                    throw new AlertException("Order Detail is null");

                // Only ticked bags count, and their GUIDs identify the bags for the unpick call.
                var scannedBags = ScannedBags.Where(bBag => bBag.IsTicked).Select(bBag => bBag.BagGuid).ToList();

                if (scannedBags.Count < 1)
                    throw new AlertException("Select a record to delete!");

                if (await CoreMethods.DisplayAlert("Delete", "Are you sure you wish to delete selected bags?", "Yes", "No"))
                {
                    // Remove from Picked Qty; the old quantity comes back unless the server takes the new one.
                    decimal decPickedQty = SelectedOrderDetail.PickedQty;
                    SelectedOrderDetail.PickedQty -= scannedBags.Count;

                    // The drop is one unit per bag, floored at zero: PickedQty 2 with 3 ticked
                    // bags gives -1, which is stored as 0.
                    if (SelectedOrderDetail.PickedQty <= 0)
                        SelectedOrderDetail.PickedQty = 0;
                    
                    using var oConn = new SqlConnection(AppSettings.SQLConnectionString);

                    try
                    {
                        await oConn.OpenAsync();
                        if (Bag.UnPick(oConn, SelectedOrderDetail, scannedBags) > 0)
                        {
                            // Only a positive result from Bag.UnPick keeps the lowered quantity.
                            // With 5 picked and 3 ticked, success leaves 2, while a zero result or
                            // an exception lets the finally restore 5.
                            decPickedQty = SelectedOrderDetail.PickedQty;
                            // The freed bags leave the list, so a second Delete cannot count them again.
                            foreach (Bag bBag in ScannedBags.Where(bBag => bBag.IsTicked).ToList())
                                ScannedBags.Remove(bBag);

                            await CoreMethods.DisplayAlert("Delete", "Bag's have been removed.", "Ok");
                        }
                    }
                    finally
                    {
                        SelectedOrderDetail.PickedQty = decPickedQty;
                        oConn.Close();
                    }
                }
            }
            catch (Exception oEx)
            {
                await ManageExceptions(oEx, "Failed to delete selected records!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        public async void Back()
        {
            // Passes the detail back so the previous page sees its PickedQty after any deletes.
            await CoreMethods.PopPageModel(SelectedOrderDetail);
        }

        public override async void Init(object initData)
        {
            ScreenLoading();

            base.Init(initData);

            try
            {
                if (initData is not null)
                {
                    // A non-OrderDetail argument throws on this cast and is reported through
                    // ManageExceptions; a null argument leaves the list empty.
                    SelectedOrderDetail = (OrderDetail)initData;

                    using var oConn = new SqlConnection(AppSettings.SQLConnectionString);
                    await oConn.OpenAsync();

                    try
                    {
                        // Replacing the whole collection goes through the setter, which raises
                        // PropertyChanged so the bound list redraws.
                        ScannedBags = new ObservableCollection<Bag>(Bag.GetScannedBags(oConn, SelectedOrderDetail.OrderDetailID));
                    }
                    finally
                    {
                        oConn.Close();
                    }
                }
            }
            catch (Exception oEx)
            {
                await ManageExceptions(oEx, "Initial form load failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }
    }
}
