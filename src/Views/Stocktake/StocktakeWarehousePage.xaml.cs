/*
 * Code-behind that builds the page's compiled XAML layout on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Stocktake
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeWarehousePage : BasePage
    {
        public StocktakeWarehousePage()
        {
            // Named XAML elements stay null until this call.
            InitializeComponent();
        }
    }
}
