/*
 * Code-behind for a page whose XAML is compiled at build time and turned into controls on
 * construction.
 */
using FreshMvvm;
using Honeywell.AIDC.CrossPlatform;
using Newtonsoft.Json;
using Plugin.Settings;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ALTALIX.Controls;

namespace ALTALIX.Views.Loading
{
    [XamlCompilation(
        XamlCompilationOptions.Compile)]
    public partial class LoadingDetailPage : BasePage
    {
        public LoadingDetailPage()
        {
            // Creates the controls declared in the XAML, so named elements are null before this
            // call.
            InitializeComponent();
        }
    }
}
