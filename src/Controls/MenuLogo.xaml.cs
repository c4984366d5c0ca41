/*
 * Code-behind for a XAML content view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuLogo : ContentView
    {
        public MenuLogo()
        {
            InitializeComponent();
        }
    }
}
