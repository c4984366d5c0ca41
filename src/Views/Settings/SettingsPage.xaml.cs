/*
 * Code-behind for the settings screen, whose constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage  
    {
        public SettingsPage()
        {
            InitializeComponent();
        } 
    }
}
