/*
 * Page code-behind, compiled from XAML at build time; its only logic is building its
 * markup-defined layout.
 */
using FreshMvvm;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Loading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : BasePage
    {
        public LoadingPage()
        {
            // Creates the XAML-declared elements; without this call the page would show none of
            // them.
            InitializeComponent();
        }
    }
}
