/*
 * Code-behind for the download data screen; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadDataPage : BasePage
    {
        #region - constructors, destructors
        public DownloadDataPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
