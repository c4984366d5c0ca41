/*
 * Links the scanning of bags to the picking of an order's lines: a scanned or searched bag is
 * matched to an order detail by product code, the pick is written to the SQL database and the
 * picked count is raised. When no line is left short, the order is marked complete and the page
 * closes. Init must run first, since it loads the order details and the status list that
 * completion depends on. The scanner handler is attached while the view is showing and detached
 * when it hides. Each operation opens its own SqlConnection and closes it in a finally block.
 */
#region System

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

#endregion System

#region Third_party

using Xamarin.Forms;

#endregion Third_party

#region Project

using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Hardware;
using ALTALIX.Models;

#endregion Project

namespace ALTALIX.Views.Orders {
	public class OrderDetailPickingPageModel : BasePageModel {
		private BarcodeScanner m_bsBarcodeScanner;
		private ObservableCollection<OrderDetail> m_lstOrderDetails = new ObservableCollection<OrderDetail>();
		private Order m_oSelectedOrder;
		private OrderDetail m_oSelectedOrderDetail;
		private string m_strStatusMessage = string.Empty;
		private List<Status> m_lstStatusList = new List<Status>();
		private Bag m_bSelectedBag;

		/// <summary>
		/// Scanner events are marshalled to the main thread because ProcessBarcode changes bound
		/// properties; errors are handled inside ProcessBarcode, since nothing awaits this lambda.
		/// </summary>
		private void m_bsBarcodeScanner_BarcodeScanned(object sender, BarcodeScannedEventArgs e) {
			Device.BeginInvokeOnMainThread(async() => await ProcessBarcode(e.Barcode, e.Symbology));
		}

		public Order SelectedOrder {
			get { return m_oSelectedOrder; }
			set {
				m_oSelectedOrder = value;
				RaisePropertyChanged("SelectedOrder");
			}
		}

		public OrderDetail SelectedOrderDetail {
			get { return m_oSelectedOrderDetail; }
			set {
				m_oSelectedOrderDetail = value;
				RaisePropertyChanged("SelectedOrderDetail");
			}
		}

		public ObservableCollection<OrderDetail> OrderDetails {
			get { return m_lstOrderDetails; }
			set {
				m_lstOrderDetails = value;
				RaisePropertyChanged("OrderDetails");
			}
		}

		public string StatusMessage {
			// The getter adds a prefix, so setting "Order has been complete!" shows "Status: Order
			// has been complete!".
			get { return "Status: " + m_strStatusMessage; }
			set {
				m_strStatusMessage = value;
				RaisePropertyChanged("StatusMessage");
			}
		}

		public Bag SelectedBag {
			get { return m_bSelectedBag; }
			set {
				m_bSelectedBag = value;
				RaisePropertyChanged("SelectedBag");
			}
		}

		/// <summary>
		/// Reachability is tested before any connection is opened, and every failure goes to
		/// ManageExceptions. ScreenFinished sits in finally so the loading screen is cleared on
		/// both paths.
		/// </summary>
		private async Task ProcessBarcode(String strBarcode, BarcodeSymbology bsSymbology) {
			ScreenLoading("Loading...");

			try {
				if (!General.TestConnection(AppSettings.SQLConnectionString, 5, false)) {
					throw new AlertException("Server could not be reached – Check Wi-Fi Connectivity, and Server Availability.");
				}

				await ProcessBag(strBarcode);
			} catch (Exception exc) {
				await ManageExceptions(exc, "Processing barcode has failed!");
			} finally {
				ScreenFinished();
			}
		}

		/// <summary>
		/// The scanned text is used directly as the BagID, and the bag found becomes SelectedBag,
		/// which PickBagID then reads.
		/// </summary>
		private async Task ProcessBag(String strBagID) {
			using(SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString)) {
				await scConnection.OpenAsync();

				try {
					SelectedBag = Bag.GetBagByBagID(scConnection, strBagID);
					if (SelectedBag == null) throw new AlertException($"BagID ({strBagID}) not Found – Check System Bag Data.");

					PickBagID(scConnection, SelectedBag.BagID);
				} finally {
					scConnection.Close();
				}
			}
		}

		/// <summary>
		/// Needs SelectedBag set and an open connection. Products are matched case-insensitively
		/// and only the first matching detail is used. Checks run in order: product present,
		/// quantity left, bag not yet scanned for this detail. For example, with OrderedQty 2 and
		/// PickedQty 1 the checks pass and Pick receives 2; with PickedQty 2 the scan is rejected.
		/// </summary>
		private void PickBagID(SqlConnection scConnection, String strBagID) {
			SelectedOrderDetail = OrderDetails.FirstOrDefault(od => od.Product.ProductCode.ToUpper() == SelectedBag.ProductCode.ToUpper());
			if (SelectedOrderDetail == null) throw new AlertException($"Product Code ({SelectedBag.ProductCode}) not found in order.");
			if (SelectedOrderDetail.PickedQty >= SelectedOrderDetail.OrderedQty) throw new Exception("Total Product QTY already picked, Scan Aborted and not processed, please scan other products.");
			if (OrderDetail.CheckBagScanned(scConnection, strBagID, SelectedOrderDetail.OrderDetailID)) throw new AlertException("Bag Already scanned, Scan Aborted and not processed, please scan a new bag.");

			// The raised count is passed to Pick and kept in memory only once Pick has stored it.
			if (OrderDetail.Pick(scConnection, strBagID, SelectedOrderDetail.OrderDetailID, SelectedOrderDetail.PickedQty + 1) < 1) throw new AlertException("Unable to pick order detail!");
			SelectedOrderDetail.PickedQty += 1;
			
			// Set before the completion check, so a completed order replaces this message with its
			// own.
			StatusMessage = $"Last Scanned Bag ID ({SelectedBag.BagID})";
			CheckOrderComplete(scConnection);
		}

		private bool CheckOrderComplete(SqlConnection scConnection) {
			// Complete when no detail has PickedQty below OrderedQty, which is also true for an
			// empty list.
			Boolean blnOrderComplete = OrderDetails.FirstOrDefault(o => o.PickedQty < o.OrderedQty) == null;
			if (blnOrderComplete) {
				// Looks up the status by its description, ignoring case, in the list loaded by
				// Init; without it the order cannot be completed.
				Status sStatus = m_lstStatusList.FirstOrDefault(s => s.StatusDescription.ToUpper().Equals("COMPLETE"));
				if(sStatus == null) throw new AlertException("Complete status ID is not found!");

				// The database is updated before the in-memory order. The alert is not awaited,
				// and the page model is popped straight after.
				Order.SetStatus(scConnection, SelectedOrder.OrderGuid, sStatus.StatusID);
				SelectedOrder.Status = sStatus;

				StatusMessage = "Order has been complete!";
				CoreMethods.DisplayAlert("Alert", "Order has been complete!", "Ok");
				CoreMethods.PopPageModel(false, true);
			}

			return blnOrderComplete;
		}

		private Boolean m_blnViewBagsCommandCanExecute = true;
		public Command ViewBagsCommand {
			get;
		}

		/// <summary>
		/// The command is disabled while it runs so repeated taps cannot push the page twice, and
		/// re-enabled in finally.
		/// </summary>
		private async void ViewBags() {
			try {
				m_blnViewBagsCommandCanExecute = false;
				ViewBagsCommand.ChangeCanExecute();

				if (SelectedOrderDetail == null) throw new AlertException("Order detail not selected!");
				// The bags page gets the selected detail; the detail it sends back is handled by
				// ReverseInit.
				await CoreMethods.PushPageModel<OrderDetailViewBagsPageModel>(SelectedOrderDetail, false, true);
			} catch(Exception e) {
				await ManageExceptions(e, "");
			} finally {
				m_blnViewBagsCommandCanExecute = true;
				ViewBagsCommand.ChangeCanExecute();
			}
		}

		private Boolean m_blnClearCommandCanExecute = true;
		public Command ClearCommand {
			get;
		}

		/// <summary>
		/// The in-memory count is zeroed only when ClearPick reports at least one affected row, so
		/// memory follows the database.
		/// </summary>
		private async void Clear() {
			try {
				m_blnClearCommandCanExecute = false;
				ClearCommand.ChangeCanExecute();

				if (SelectedOrderDetail == null) throw new AlertException("Order detail not selected!");

				using(SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString)) {
					await scConnection.OpenAsync();
					try {
						if (OrderDetail.ClearPick(scConnection, SelectedOrderDetail.OrderDetailID) > 0) {
							SelectedOrderDetail.PickedQty = decimal.Zero;
						}
					} finally {
						scConnection.Close();
					}
				}
			} catch (Exception e) {
				await ManageExceptions(e, "");
			} finally {
				m_blnClearCommandCanExecute = true;
				ClearCommand.ChangeCanExecute();
			}
		}

		public Command<String> SearchCommand {
			get;
		}

		/// <summary>
		/// Only loads the bag into SelectedBag without picking it; PickBagCommand then picks it.
		/// Unlike the scan path, there is no connectivity test and no can-execute flag.
		/// </summary>
		private async void SearchBag(String strBagID) {
			ScreenLoading("Loading...");

			try {
				using(SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString)) {
					scConnection.Open();

					try {
						SelectedBag = Bag.GetBagByBagID(scConnection, strBagID);
						if(SelectedBag == null) throw new AlertException($"Bag ID ({strBagID}) not found - Check System Bag Data!");
					} finally {
						scConnection.Close();
					}
				}
			} catch (Exception e) {
				await ManageExceptions(e, "Searching bag has failed!");
			} finally {
				ScreenFinished();
			}
		}

		private Boolean m_blnPickBagCommandCanExecute = true;
		public Command PickBagCommand {
			get;
		}
		/// <summary>
		/// Does nothing when no bag has been searched or scanned; otherwise it runs the same checks
		/// as a scan.
		/// </summary>
		private async void PickBag() {
			try {
				m_blnPickBagCommandCanExecute = false;
				PickBagCommand.ChangeCanExecute();

				using(SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString)) {
					await scConnection.OpenAsync();

					try {
						if(SelectedBag != null) PickBagID(scConnection, SelectedBag.BagID);
					} finally {
						scConnection.Close();
					}
				}
			} catch (Exception e) {
				await ManageExceptions(e, "");
			} finally {
				m_blnPickBagCommandCanExecute = true;
				PickBagCommand.ChangeCanExecute();
			}
		}

		/// <summary>
		/// The scanner is created once and reused. The handler is added on each appearance and
		/// removed on disappearing, so it is never attached twice.
		/// </summary>
		protected override async void ViewIsAppearing(object sender, EventArgs e) {
			if (m_bsBarcodeScanner == null) {
				m_bsBarcodeScanner = new BarcodeScanner();
			}

			m_bsBarcodeScanner.BarcodeScanned += m_bsBarcodeScanner_BarcodeScanned;
			await m_bsBarcodeScanner.Open();
		}

		protected override async void ViewIsDisappearing(object sender, EventArgs e) {
			if (m_bsBarcodeScanner != null) {
				m_bsBarcodeScanner.BarcodeScanned -= m_bsBarcodeScanner_BarcodeScanned;
				await m_bsBarcodeScanner.Close();
			}
		}

		/// <summary>
		/// Three of the commands read their can-execute flags, so ChangeCanExecute calls update the
		/// bound controls. SearchCommand has no such guard.
		/// </summary>
		public OrderDetailPickingPageModel() {
			ViewBagsCommand = new Command(ViewBags, () => m_blnViewBagsCommandCanExecute);
			ClearCommand = new Command(Clear, () => m_blnClearCommandCanExecute);
			SearchCommand = new Command<String>(SearchBag);
			PickBagCommand = new Command(PickBag, () => m_blnPickBagCommandCanExecute);
		}

		/// <summary>
		/// initData must be an Order. If it is null, the details stay empty and the status list is
		/// not loaded. The status list comes from the local SQLite database, not from the SQL
		/// connection.
		/// </summary>
		public async override void Init(object initData) {
			ScreenLoading("Loading...");
			base.Init(initData);

			try {
				if(initData != null) {
					SelectedOrder = (Order)initData;

					using(SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString)) {
						await scConnection.OpenAsync();

						try {
							OrderDetails = new ObservableCollection<OrderDetail>(OrderDetail.GetOrderDetails(scConnection, SelectedOrder.OrderGuid));
							m_lstStatusList = await Status.GetStatus(SQLiteDatabase);
						} finally {
							scConnection.Close();
						}
					}	
				}
			} catch(Exception e) {
				await ManageExceptions(e, "Initial form load failed!");
			} finally {
				ScreenFinished();
			}
		}

		public async override void ReverseInit(object returnData) {
			base.ReverseInit(returnData);

			try {
				if (returnData != null) {
					OrderDetail odOrderDetail = (OrderDetail)returnData;

					// The returned detail replaces the entry with the same OrderDetailID so the
					// list shows its changes. If there is no match, IndexOf gives -1, the indexer
					// throws, and ManageExceptions reports it.
					Int32 intIndex = OrderDetails.IndexOf(OrderDetails.FirstOrDefault(od => od.OrderDetailID == odOrderDetail.OrderDetailID));
					OrderDetails[intIndex] = odOrderDetail;
				}
			} catch (Exception e) {
				await ManageExceptions(e, "Return form load failed!");
			}
		}
	}
}
