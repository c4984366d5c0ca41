/*
 * Main menu page whose view model is taken from its binding context. Each time the page appears,
 * it awaits MainMenu on that model and passes it the page's tab view.
 */
using FreshMvvm;
using ALTALIX.Helpers;
using ALTALIX.Models;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Main_Menus
{
    public partial class MainPage : BasePage
    {
        public MainPage()
        {
            InitializeComponent();
        }
        public MainPageModel ViewModel
        {
            get
            {
                return (MainPageModel)BindingContext;
            }
        }
        protected override async void OnAppearing()
        {
            await ViewModel.MainMenu(sfTabView);
        }
    }
}
