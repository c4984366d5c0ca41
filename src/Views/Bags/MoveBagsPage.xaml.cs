using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Bags
{
    /// <summary>
    /// Page to view and move bags.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveBagsPage : BasePage
    {
        /// <summary>
        /// Constructor only builds the XAML; the bound view model is supplied outside this class.
        /// </summary>
        public MoveBagsPage()
        {
            // Required so the compiled XAML creates the named controls and bindings.
            InitializeComponent();
        }
    }
}
