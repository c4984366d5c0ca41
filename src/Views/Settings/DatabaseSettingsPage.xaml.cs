/*
 * Code-behind for the database settings screen; its constructor only loads the compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatabaseSettingsPage : BasePage
    {
        #region - constructors, destructors
        public DatabaseSettingsPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
