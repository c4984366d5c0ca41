/*
 * Lets the user pick a warehouse from a searchable list and then opens either the stocktake or the
 * bag-moving screen for it. Init loads all warehouses from the SQLite database into a private list
 * and copies that list into FilteredWarehouses, which the view shows. Search rebuilds
 * FilteredWarehouses from the full list on each query. SelectWarehouse pushes the next page model
 * with the selected warehouse as its data. The title passed to Init decides which page
 * SelectWarehouse opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ALTALIX.Models;
using ALTALIX.Exceptions;


namespace ALTALIX.Views.Stocktake
{
    public class StocktakeWarehousePageModel : BasePageModel
    {
        private Warehouse m_wSelectedWarehouse;

        #region - properties

        public ObservableCollection<Warehouse> FilteredWarehouses
        {
            get => m_lstFilteredWarehouses;
            set
            {
                m_lstFilteredWarehouses = value;
                RaisePropertyChanged("FilteredWarehouses");
            }
        }

        public Warehouse SelectedWarehouse
        {
            get => m_wSelectedWarehouse;
            set
            {
                m_wSelectedWarehouse = value;
                RaisePropertyChanged("SelectedWarehouse");
            }
        }

        public string WarehouseTitle
        {
            get => m_strWarehouseTitle;
            set
            {
                m_strWarehouseTitle = value;
                RaisePropertyChanged("WarehouseTitle");
            }
        }

        #endregion
        #region - commands

        public Command<string> SearchCommand { get; }

        private async void Search(string strSearch)
        {
            ScreenLoading("Loading...");
            try
            {
                // Case-insensitive substring match against the full list rather than the previous
                // result, so removing characters widens the result again; for example, "ma" keeps
                // "Main Store". A null search text or warehouse name throws here and is reported
                // through ManageExceptions.
                FilteredWarehouses = new ObservableCollection<Warehouse>(m_lstWarehouses.Where(w => w.WarehouseName.ToUpper().Contains(strSearch.ToUpper())).ToList());
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Unable to search data!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        public Command SelectWarehouseCommand { get; }

        private async void SelectWarehouse()
        {
            ScreenLoading("Loading...");
            try
            {
                // The AlertException carries the user-facing message into ManageExceptions instead
                // of navigating without a warehouse.
                if (SelectedWarehouse == null)
                {
                    throw new AlertException("Warehouse has not been selected!");
                }

                // Only the exact title "Stocktake" opens the stocktake page; any other title
                // passed to Init opens the bag-moving page.
                if (WarehouseTitle == "Stocktake")
                {
                    await CoreMethods.PushPageModel<StocktakePageModel>(SelectedWarehouse);
                }
                else
                {
                    await CoreMethods.PushPageModel<Bags.MoveBagsPageModel>(SelectedWarehouse);
                }
            }
            catch (Exception ex)
            {
                await ManageExceptions(ex, "Unable to select warehouse!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        #endregion
        #region - constructors, destructors

        public StocktakeWarehousePageModel()
        {
            SearchCommand = new Command<string>(Search);
            SelectWarehouseCommand = new Command(SelectWarehouse);
        }

        #endregion
        #region - internal variables

        /// <summary>
        /// Full unfiltered warehouse list filled by Init; Search always filters this list.
        /// </summary>
        private List<Warehouse> m_lstWarehouses = new List<Warehouse>();
        private ObservableCollection<Warehouse> m_lstFilteredWarehouses = new ObservableCollection<Warehouse>();
        #endregion
        /// <summary>
        /// Default title, so when Init gets no data SelectWarehouse opens the stocktake page.
        /// </summary>
        private string m_strWarehouseTitle = "Stocktake";
        #region - methods

        public async override void Init(object initData)
        {
            ScreenLoading("Loading...");
            base.Init(initData);

            try
            {
                // A null initData keeps the default title; any other value's ToString becomes the
                // title.
                if (initData != null)
                {
                    WarehouseTitle = initData.ToString();
                }

                m_lstWarehouses = await Warehouse.GetWarehouses(SQLiteDatabase);

                FilteredWarehouses = new ObservableCollection<Warehouse>(m_lstWarehouses);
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
