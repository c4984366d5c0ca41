/*
 * Builds the main menu's data and its Syncfusion tab-view controls. DefaultMainMenu returns Tab
 * records, each with a name, title, icon name and item labels. AppSettings.MainMenuItems stores
 * these records as JSON. The other methods create a styled tab header, a content StackLayout
 * headed by a title, and a menu button bound to a command.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Syncfusion.XForms.TabView;

namespace ALTALIX.Helpers
{
    public static class TabViewDefiner
    {
        /// <summary>
        /// Gets the Default Main Menu Items.
        /// </summary>
        public static List<Tab> DefaultMainMenu()
        {
            // Each call builds a new list, so a caller can change it without affecting later
            // calls. The defaults are three tabs with two or three item labels each.
            return new List<Tab>()
            {
                new Tab() { TabName = "Stock", TabTitle = "Stock Management", TabIcon = "coins", TabItems = new List<string>() { "Stocktake", "Move Bags", "Sample Submission" } },
                new Tab() { TabName = "Outgoing", TabTitle = "Outgoing Stock", TabIcon = "file-export", TabItems = new List<string>() { "Order Picking", "Loading" } },
                new Tab() { TabName = "System", TabTitle = "System Management", TabIcon = "cogs", TabItems = new List<string>() { "Download Data", "Settings", "Log Out" } }
            };
        }

        /// <summary>
        /// Generates the Tab.
        /// </summary>
        /// <param name="strTitle">The Tab Title.</param>
        /// <param name="strIcon">The Font Awesome 5 free solid symbol.</param>
        public static SfTabItem GenerateTab(String strTitle, String strIcon)
        {
            // The icon shows only if strIcon names a glyph in the Font Awesome font file set
            // below.
            return new SfTabItem
            {
                Title = strTitle,
                SelectionColor = Color.White,
                TitleFontColor = Color.LightBlue,
                FontIconFontColor = Color.LightBlue,
                TitleFontSize = 16,
                FontIconFontFamily = "Font Awesome 5 Free-Solid-900.otf",
                IconFont = strIcon
            };
        }

        /// <summary>
        /// Generates the content layout.
        /// </summary>
        /// <param name="strTitle">The title.</param>
        public static StackLayout GenerateLayout(String strTitle)
        {
            StackLayout slLayout = new StackLayout();
            // Thickness is ordered left, top, right, bottom, so the bottom edge gets 20 units.
            slLayout.Padding = new Thickness(5, 5, 5, 20);
            slLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            slLayout.Spacing = 8;

            #region Title
            // The Style takes its setters from the HeadingLabelStyle resource through
            // BaseResourceKey.
            Label lblTitle = new Label()
            {
                Text = strTitle,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = new Style(typeof(Label)) { BaseResourceKey = "HeadingLabelStyle" }
            };
            // Added first, so the title stays above any children the caller adds later in this
            // vertical stack.
            slLayout.Children.Add(lblTitle);
            #endregion

            return slLayout;
        }

        /// <summary>
        /// Generates the menu button.
        /// </summary>
        /// <param name="strText">The button text.</param>
        /// <param name="cmdCommand">The button command.</param>
        public static Button GenerateButton(String strText, Command cmdCommand)
        {
            return new Button() { Text = strText, Command = cmdCommand, Style = new Style(typeof(Button)) { BaseResourceKey = "MenuButtonStyle" }, };
        }

        /// <summary>
        /// Tab Class.
        /// </summary>
        public class Tab
        {
            /// <summary>
            /// Public setters and the implicit parameterless constructor let Json.NET rebuild Tab
            /// objects in AppSettings.MainMenuItems.
            /// </summary>
            public String TabName { get; set; }
            public String TabIcon { get; set; }
            public String TabTitle { get; set; }

            public List<String> TabItems { get; set; }
        }
    }
}
