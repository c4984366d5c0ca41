/*
 * Base page that puts four overflow-menu actions in the toolbar and ignores the hardware back
 * button. Each action is bound by name to a command on the page's binding context.
 */
using Xamarin.Forms;

namespace ALTALIX.Views
{
    public class BaseInitialPage : ContentPage
    {
        public BaseInitialPage()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            var strIcon = "Select64.png";

            ToolbarItem downloadData = new ToolbarItem();
            downloadData.Text = "Download Data";
            downloadData.Icon = strIcon;
            downloadData.Order = ToolbarItemOrder.Secondary;
            // The binding is resolved against the BindingContext, so the page model must expose
            // DownloadDataCommand; the same holds for the three commands below.
            downloadData.SetBinding(MenuItem.CommandProperty, "DownloadDataCommand");
            ToolbarItems.Add(downloadData);

            ToolbarItem dbSetting = new ToolbarItem();
            dbSetting.Text = "Database Settings";
            dbSetting.Icon = strIcon;
            dbSetting.Order = ToolbarItemOrder.Secondary;
            dbSetting.SetBinding(MenuItem.CommandProperty, "DatabaseSettingCommand");
            ToolbarItems.Add(dbSetting);

            ToolbarItem updateApp = new ToolbarItem();
            updateApp.Text = "Check for Updates";
            updateApp.Icon = strIcon;
            updateApp.Order = ToolbarItemOrder.Secondary;
            updateApp.SetBinding(MenuItem.CommandProperty, "CheckForUpdateCommand");
            ToolbarItems.Add(updateApp);

            ToolbarItem exitApp = new ToolbarItem();
            exitApp.Text = "Exit";
            exitApp.Icon = strIcon;
            exitApp.Order = ToolbarItemOrder.Secondary;
            exitApp.SetBinding(MenuItem.CommandProperty, "CloseAppCommand");
            ToolbarItems.Add(exitApp);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back press, so the navigation stack is not
            // popped by it.
            return true;
        }

    }
}
