/*
 * Pairs a XAML-defined page, which inherits BasePage's toolbar and back-button handling, with a
 * page model that adds nothing to BasePageModel.
 */
using ALTALIX.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Validation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidationPage : BasePage
    {
        public ValidationPage()
        {
            InitializeComponent();
        }
    }

    public class ValidationPageModel : BasePageModel
    {
        public ValidationPageModel()
        {
        }
    }
}
