using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Loading : StackLayout
	{
		/// <summary>
		/// Markup defines an empty StackLayout; the page adds it last so it overlays content.
		/// </summary>
		public Loading()
		{
			InitializeComponent();
		}
	}
}
