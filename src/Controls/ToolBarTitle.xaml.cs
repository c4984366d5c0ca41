/*
 * Builds a toolbar title layout from compiled XAML, then sets its label to a fixed title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ToolBarTitle : StackLayout
	{
		public ToolBarTitle()
		{
			InitializeComponent();
            lblTitle.Text = "WMS Mobile";
		}
	}
}
