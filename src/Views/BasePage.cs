/*
 * Builds the shared base for pages: each derived page shows a navigation bar with four overflow
 * toolbar items (download data, settings, log out, exit). Each item is bound by property name to a
 * command on the page's binding context. The page also swallows the back button.
 */
using ALTALIX.Views.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ALTALIX.Views
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {
            NavigationPage.SetHasNavigationBar(this, true);

            // One icon file name is shared by all four items.
            string strToolbarIcon = "Select64.png";
            var optionDownloadData = new ToolbarItem
            {
                Text = "Download Data",
                Icon = strToolbarIcon,
                Order = ToolbarItemOrder.Secondary,
            };
            // The binding is by path rather than to an object, so the command is looked up on
            // whatever BindingContext the page gets later. BasePageModel exposes a property with
            // each of these names.
            optionDownloadData.SetBinding(MenuItem.CommandProperty, "DownloadDataCommand");
            this.ToolbarItems.Add(optionDownloadData);

            var optionSettings = new ToolbarItem
            {
                Text = "Settings",
                Icon = strToolbarIcon,
                Order = ToolbarItemOrder.Secondary,
            };
            optionSettings.SetBinding(MenuItem.CommandProperty, "SettingCommand");
            this.ToolbarItems.Add(optionSettings);

            var optionLogOut = new ToolbarItem
            {
                Text = "Log Out",
                Icon = strToolbarIcon,
                Order = ToolbarItemOrder.Secondary,
            };
            optionLogOut.SetBinding(MenuItem.CommandProperty, "LogOutCommand");
            this.ToolbarItems.Add(optionLogOut);

            var optionCloseApp = new ToolbarItem
            {
                Text = "Exit",
                Icon = strToolbarIcon,
                Order = ToolbarItemOrder.Secondary,
            };
            // CloseAppCommand closes the app.
            optionCloseApp.SetBinding(MenuItem.CommandProperty, "CloseAppCommand");
            this.ToolbarItems.Add(optionCloseApp);
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press is handled, so the back button does not
        /// navigate away from the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }

}
