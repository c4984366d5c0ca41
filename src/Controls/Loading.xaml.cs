/*
 * A StackLayout control whose whole layout comes from its compiled XAML, built at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loading : StackLayout
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
