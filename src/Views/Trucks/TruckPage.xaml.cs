/*
 * Code-behind for a compiled XAML page that only builds its markup-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Trucks {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TruckPage : BasePage {
        public TruckPage() {
            // Builds the XAML tree; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
