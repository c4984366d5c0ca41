/*
 * Records bag barcode scans against an order, truck and trailer. Init takes the order and truck
 * from a dictionary, loads that truck's trailers, selects the first one, and offers to resume an
 * existing loading for the order. While the view is shown, scanner events run ProcessBarcode on
 * the main thread. ProcessBarcode checks the server, then ProcessBag creates or updates the
 * loading, finds or adds the detail line for the bag's product, marks the bag loaded and refreshes
 * that line's quantity.
 */
using ALTALIX.Exceptions;
using ALTALIX.Helpers;
using ALTALIX.Hardware;
using ALTALIX.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ALTALIX.Views.Loading
{
	public class LoadingDetailPageModel : BasePageModel
	{
		public Models.Loading SelectedLoading
		{
			get => m_lSelectedLoading;
			set
			{
				m_lSelectedLoading = value;
				RaisePropertyChanged("SelectedLoading");
			}
		}
		private Models.Loading m_lSelectedLoading;

		public Order SelectedOrder
		{
			get => m_oSelectedOrder;
			set
			{
				m_oSelectedOrder = value;
				RaisePropertyChanged("SelectedOrder");
			}
		}
		/// <summary>
		/// Starts as an empty Order rather than null, so SelectedOrder.OrderGuid can be read even
		/// if Init received no data.
		/// </summary>
		private Order m_oSelectedOrder = new Order();

		public Truck SelectedTruck
		{
			get => m_tSelectedTruck;
			set
			{
				m_tSelectedTruck = value;
				RaisePropertyChanged("SelectedTruck");
			}
		}
		private Truck m_tSelectedTruck;

		public Trailer SelectedTrailer
		{
			get => m_tSelectedTrailer;
			set
			{
				m_tSelectedTrailer = value;
				RaisePropertyChanged("SelectedTrailer");
			}
		}
		private Trailer m_tSelectedTrailer;

		public List<Trailer> Trailers
		{
			get => m_lstTrailers;
			set
			{
				m_lstTrailers = value;
				RaisePropertyChanged("Trailers");
			}
		}
		private List<Trailer> m_lstTrailers = new List<Trailer>();

		public ObservableCollection<LoadingDetail> LoadingDetails
		{
			get => m_ocLoadingDetails;
			set
			{
				m_ocLoadingDetails = value;
				RaisePropertyChanged("LoadingDetails");
			}
		}
		private ObservableCollection<LoadingDetail> m_ocLoadingDetails = new ObservableCollection<LoadingDetail>();

		public LoadingDetail SelectedLoadingDetail
		{
			get => m_ldSelectedLoadingDetail;
			set
			{
				m_ldSelectedLoadingDetail = value;
				RaisePropertyChanged("SelectedLoadingDetail");
			}
		}
		private LoadingDetail m_ldSelectedLoadingDetail;

		public string StatusMessage
		{
			// The getter adds the prefix on every read. After a scan of bag 123 the bound text is
			// "Status: Last Scanned Bag ID (123)", and before any scan it is just "Status: ".
			get => "Status: " + m_strStatusMessage;
			set
			{
				m_strStatusMessage = value;
				RaisePropertyChanged("StatusMessage");
			}
		}
		private string m_strStatusMessage = string.Empty;

		public string Gross
		{
			get => m_strGross;
			set
			{
				m_strGross = value;
				RaisePropertyChanged("Gross");
			}
		}
		private string m_strGross = string.Empty;

		public string Tare
		{
			get => m_strTare;
			set
			{
				m_strTare = value;
				RaisePropertyChanged("Tare");
			}
		}
		private string m_strTare = string.Empty;

		private BarcodeScanner m_bsBarcodeScanner;

		private void m_bsBarcodeScanner_BarcodeScanned(object sender, BarcodeScannedEventArgs e)
		{
			// The scanner event may arrive off the UI thread. Marshalling keeps the bound
			// properties and the ObservableCollection updates on the main thread. Nothing awaits
			// the lambda, so ProcessBarcode must handle its own errors.
			Device.BeginInvokeOnMainThread(async () => { await ProcessBarcode(e.Barcode, e.Symbology); });
		}

		private async Task ProcessBarcode(string strBarcode, BarcodeSymbology bsSymbology)
		{
			ScreenLoading("Loading...");

			try
			{
				// Fails fast with an alert when the server can't be reached, before any database
				// work or connection opening in ProcessBag.
				if (!General.TestConnection(AppSettings.SQLConnectionString, 5, false)) { throw new AlertException("Server could not be reached – Check Wi-Fi Connectivity, and Server Availability."); }

				await ProcessBag(strBarcode);
			}
			catch (Exception ex)
			{
				// Every failure ends up here, including the AlertException messages thrown in
				// ProcessBag. The finally then clears the loading state whether the scan worked or
				// not.
				await ManageExceptions(ex, "Processing barcode has failed!");
			}
			finally
			{
				ScreenFinished();
			}
		}

		private async Task ProcessBag(string strBagID)
		{
			using (SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString))
			{
				await scConnection.OpenAsync();

				try
				{
					// Gross and Tare are re-read from their bound text on every scan. The latest
					// values the user entered are written by the insert or update below.
					decimal dGross = Converters.ConvertToDecimal(Gross);
					decimal dTare = Converters.ConvertToDecimal(Tare);

					Bag bBag = Bag.GetBagByBagID(scConnection, strBagID);

					if (bBag == null) { throw new AlertException("BagID (" + strBagID + ") not Found – Check System Bag Data."); }

					// Checked before the Loading and detail rows are written, so a scan with no
					// trailer leaves nothing behind.
					if (SelectedTrailer == null)
					{
						throw new AlertException("Trailer not selected!");
					}

					// The first successful scan creates the loading. Later scans update its gross
					// and tare, then re-read the row so SelectedLoading matches what was stored.
					if (SelectedLoading == null)
					{
						SelectedLoading = Models.Loading.Insert(scConnection, DateTime.Now, "", dGross, dTare, DateTime.Now, AppSettings.Employee.EmployeeID, SelectedOrder.OrderGuid);
					}
					else
					{
						Models.Loading.Update(scConnection, SelectedLoading.LoadingGuid, "", dGross, dTare, DateTime.Now);
						SelectedLoading = Models.Loading.GetLoading(scConnection, SelectedLoading.LoadingGuid);
					}

					// There is one detail line per product code. A bag whose product has no line
					// yet gets a new row, inserted at the top of the list so it shows first.
					SelectedLoadingDetail = LoadingDetails.FirstOrDefault(ld => ld.Product.ProductCode == bBag.ProductCode);

					if (SelectedLoadingDetail == null)
					{
						SelectedLoadingDetail = LoadingDetail.Insert(scConnection, SelectedLoading.LoadingGuid, SelectedOrder.OrderGuid, bBag.ProductCode);

						LoadingDetails.Insert(0, SelectedLoadingDetail);
					}

					// Links the bag to the truck, the trailer and the detail line. SelectedTruck
					// comes from Init, so a scan without initialisation data fails here.
					Bag.Load(scConnection, bBag.BagID, SelectedTruck.TruckID, SelectedTrailer.TrailerID, SelectedLoadingDetail.LoadingDetailID);

					// The returned detail replaces the selected one, in the list too, so the shown
					// quantity reflects the database count after this bag.
					LoadingDetail ldLoaded = LoadingDetail.IncrementQty(scConnection, SelectedLoadingDetail.LoadingDetailID);
					// SelectedLoadingDetail is either an item taken from the list or the one just
					// inserted, so IndexOf finds it. Setting by index raises a Replace change,
					// which redraws that row.
					LoadingDetails[LoadingDetails.IndexOf(SelectedLoadingDetail)] = ldLoaded;
					SelectedLoadingDetail = ldLoaded;

					StatusMessage = "Last Scanned Bag ID (" + bBag.BagID + ")";
				}
				finally
				{
					scConnection.Close();
				}
			}
		}

		/// <summary>
		/// If the user answers No, SelectedLoading stays null. The next scan then inserts a new
		/// loading for the same order instead of reusing the found one.
		/// </summary>
		private async Task CheckOrder(SqlConnection scConnection)
		{
			//do they want to resume?
			Models.Loading lLoading = Models.Loading.GetLoadingByOrder(scConnection, SelectedOrder.OrderGuid);
			if (lLoading != null)
			{
				//Alert
				bool bContinue = await CoreMethods.DisplayAlert("Alert", "Loading record has been found, do you wish to resume?", "Yes", "No");
				if (bContinue == true)
				{
					SelectedLoading = lLoading;
					// The loading's lines come with it, so its products keep their lines.
					LoadingDetails = new ObservableCollection<LoadingDetail>(LoadingDetail.GetLoadingDetails(scConnection, lLoading.LoadingGuid));
				}
			}
		}

		protected override async void ViewIsAppearing(object sender, EventArgs e)
		{
			// The scanner is created once and reused. The handler is attached on each appearance
			// and removed when the view disappears, so repeated visits don't stack subscriptions.
			if (m_bsBarcodeScanner == null) { m_bsBarcodeScanner = new BarcodeScanner(); }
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

		public override async void Init(object initData)
		{
			ScreenLoading("Loading...");

			base.Init(initData);

			try
			{
				using (SqlConnection scConnection = new SqlConnection(AppSettings.SQLConnectionString))
				{
					await scConnection.OpenAsync();

					try
					{
						if (initData != null)
						{
							// initData must be a dictionary holding an Order under "Order" and a
							// Truck under "Truck". A wrong type or a missing key throws and is
							// reported through the catch below.
							Dictionary<string, object> dicDictionary = (Dictionary<string, object>)initData;

							SelectedOrder = (Order)dicDictionary["Order"];
							SelectedTruck = (Truck)dicDictionary["Truck"];

							Trailers = Trailer.GetTrailers(scConnection, SelectedTruck.TruckID);

							// A truck with no trailers leaves SelectedTrailer null. Every scan is
							// then rejected with "Trailer not selected!".
							if (Trailers.Count > 0) { SelectedTrailer = Trailers[0]; }

							// Runs last, after order, truck and trailer are set, so a resumed
							// loading uses the same selections.
							await CheckOrder(scConnection);
						}
					}
					finally
					{
						scConnection.Close();
					}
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
	}
}
