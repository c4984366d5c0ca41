/*
 * Page code-behind that, once its XAML is loaded, makes the list item from each finished swipe the
 * view model's selected sample.
 */
using ALTALIX.Models;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Samples
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SampleSubmissionPage : BasePage
	{
		public SampleSubmissionPage()
		{
			InitializeComponent();
            slvSamples.SwipeEnded += (s, e) =>
            {
                // Swipes that end without item data leave the current selection unchanged.
                if (e.ItemData != null)
                {
                    ViewModel.SelectedSample = (Sample)e.ItemData;
                }
            };
        }
        public SampleSubmissionPageModel ViewModel { get => (SampleSubmissionPageModel)BindingContext; }
    }
}
