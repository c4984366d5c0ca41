/*
 * Builds the main menu and the navigation commands behind its buttons. MainMenu clears the given
 * tab view. For each tab definition in AppSettings.MainMenuItems, it creates a tab with a titled
 * layout, adds a button for each recognised item name, wraps the layout in a scroll view and
 * appends the tab. Each navigation command is paired with a can-execute flag. Its handler clears
 * the flag and calls ChangeCanExecute before pushing a page model, then sets the flag back in
 * finally, so a button stays disabled while its navigation is in progress.
 */
using ALTALIX.Helpers;
using Tab = ALTALIX.Helpers.TabViewDefiner.Tab;
using ALTALIX.Views.Orders;
using ALTALIX.Views.Samples;
using ALTALIX.Views.Settings;
using ALTALIX.Views.Stocktake;
using ALTALIX.Views.Validation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ALTALIX.Views.Main_Menus
{
    public class MainPageModel : BasePageModel
    {
        /// <summary>
        /// This is read through on each access, so the menu reflects AppSettings.MainMenuItems at
        /// the moment MainMenu runs.
        /// </summary>
        public List<Tab> MainMenuItems => AppSettings.MainMenuItems;

        public MainPageModel()
        {
            // Each predicate reads its own flag field, so a handler can disable and re-enable its
            // button by toggling the flag and calling ChangeCanExecute.
            SampleSubmissionCommand = new Command(SampleSubmission, () => m_blnSampleSubmissionCommandCanExecute);
            MoveBagsCommand = new Command(MoveBags, () => m_blnMoveBagsCommandCanExecute);
            OrderPickingCommand = new Command(OrderPicking, () => m_blnOrderPickingCommandCanExecute);
            LoadingCommand = new Command(Loading, () => m_blnLoadingCommandCanExecute);
            StocktakeCommand = new Command(Stocktake, () => m_blnStocktakeCommandCanExecute);
            ValidationCommand = new Command(Validation, () => m_blnValidationCommandCanExecute);
        }

        /// <summary>
        /// Creates the main menus tabs.
        /// </summary>
        public async Task MainMenu(Syncfusion.XForms.TabView.SfTabView stvTabView)
        {
            // The loading indicator is shown first, and the finally block closes it even if
            // building a tab throws.
            ScreenLoading("Loading...");

            try
            {
                // Clearing first means a second call to MainMenu rebuilds the tabs instead of
                // appending duplicates.
                stvTabView.Items.Clear();

                foreach (Tab tab in MainMenuItems)
                {
                    var lTab = TabViewDefiner.GenerateTab(tab.TabName, tab.TabIcon); //creates the tab
                    var lTabLayout = TabViewDefiner.GenerateLayout(tab.TabTitle); //sets up layout
                    var lScrollView = new ScrollView(); //every page needs a scroll view

                    foreach (string lstrTabItem in tab.TabItems) //for each button in tab items
                    {
                        // Names are matched exactly, with ordinal case-sensitive string
                        // comparison. An unlisted name adds no button, so a tab can end up with an
                        // empty layout. Buttons follow the order of TabItems.
                        switch (lstrTabItem) //if button name equals (do the command)
                        {
                            case "Sample Submission":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, SampleSubmissionCommand));
                                break;

                            case "Move Bags":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, MoveBagsCommand));
                                break;

                            case "Order Picking":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, OrderPickingCommand));
                                break;

                            case "Loading":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, LoadingCommand));
                                break;

                            case "Stocktake":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, StocktakeCommand));
                                break;

                            case "Validation":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, ValidationCommand));
                                break;

                            case "Settings":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, SettingCommand));
                                break;

                            case "Download Data":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, DownloadDataCommand));
                                break;

                            case "Log Out":
                                lTabLayout.Children.Add(TabViewDefiner.GenerateButton(lstrTabItem, LogOutCommand));
                                break;
                        }
                    }

                    // The layout sits inside the scroll view so a tab with many buttons can
                    // scroll, and the tab is added only once its content is complete.
                    lScrollView.Content = lTabLayout;
                    lTab.Content = lScrollView;
                    stvTabView.Items.Add(lTab);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so tabs added before the failure stay in the tab
                // view and later ones are not built.
                await ManageExceptions(ex, "Loading main menu has failed!");
            }
            finally
            {
                ScreenFinished();
            }
        }

        #region Commands

        public Command SampleSubmissionCommand { get; }
        /// <summary>
        /// Starts true so the button is enabled until a tap begins navigation.
        /// </summary>
        private bool m_blnSampleSubmissionCommandCanExecute = true;

        private async void SampleSubmission()
        {
            try
            {
                // Disabling before the await stops repeated taps from pushing the same page twice
                // while the push is running.
                m_blnSampleSubmissionCommandCanExecute = false;
                SampleSubmissionCommand.ChangeCanExecute();

                await CoreMethods.PushPageModel<SampleSubmissionPageModel>();
            }
            finally
            {
                // This runs even when the push throws, so the button is not left disabled.
                m_blnSampleSubmissionCommandCanExecute = true;
                SampleSubmissionCommand.ChangeCanExecute();
            }
        }

        public Command MoveBagsCommand { get; }
        private bool m_blnMoveBagsCommandCanExecute = true;

        private async void MoveBags()
        {
            try
            {
                m_blnMoveBagsCommandCanExecute = false;
                MoveBagsCommand.ChangeCanExecute();

                // Move Bags and Stocktake open the same warehouse page model and differ only in
                // the string passed as init data.
                await CoreMethods.PushPageModel<StocktakeWarehousePageModel>("Move Bags");
            }
            finally
            {
                m_blnMoveBagsCommandCanExecute = true;
                MoveBagsCommand.ChangeCanExecute();
            }
        }

        public Command OrderPickingCommand { get; }
        private bool m_blnOrderPickingCommandCanExecute = true;

        private async void OrderPicking()
        {
            try
            {
                m_blnOrderPickingCommandCanExecute = false;
                OrderPickingCommand.ChangeCanExecute();

                await CoreMethods.PushPageModel<OrderPickingPageModel>("Order Picking");
            }
            finally
            {
                m_blnOrderPickingCommandCanExecute = true;
                OrderPickingCommand.ChangeCanExecute();
            }
        }

        public Command LoadingCommand { get; }
        private bool m_blnLoadingCommandCanExecute = true;

        private async void Loading()
        {
            try
            {
                m_blnLoadingCommandCanExecute = false;
                LoadingCommand.ChangeCanExecute();

                // Loading opens OrderPickingPageModel, the same page model as Order Picking,
                // passing "Loading" as init data instead of "Order Picking".
                await CoreMethods.PushPageModel<OrderPickingPageModel>("Loading");
            }
            finally
            {
                m_blnLoadingCommandCanExecute = true;
                LoadingCommand.ChangeCanExecute();
            }
        }

        public Command StocktakeCommand { get; }
        private bool m_blnStocktakeCommandCanExecute = true;

        private async void Stocktake()
        {
            try
            {
                m_blnStocktakeCommandCanExecute = false;
                StocktakeCommand.ChangeCanExecute();

                await CoreMethods.PushPageModel<StocktakeWarehousePageModel>("Stocktake");
            }
            finally
            {
                m_blnStocktakeCommandCanExecute = true;
                StocktakeCommand.ChangeCanExecute();
            }
        }

        public Command ValidationCommand { get; }
        private bool m_blnValidationCommandCanExecute = true;

        private async void Validation()
        {
            try
            {
                m_blnValidationCommandCanExecute = false;
                ValidationCommand.ChangeCanExecute();

                // Like Sample Submission, Validation pushes its page model without any init data.
                await CoreMethods.PushPageModel<ValidationPageModel>();
            }
            finally
            {
                m_blnValidationCommandCanExecute = true;
                ValidationCommand.ChangeCanExecute();
            }
        }
        #endregion
    }
}
