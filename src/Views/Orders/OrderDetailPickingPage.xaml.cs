/*
 * Code-behind for a XAML page that stores the order detail from the last swiped list row as the
 * view model's selected detail.
 */
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderDetailPickingPage : BasePage
    {
        public OrderDetailPickingPage()
        {
            InitializeComponent();

            slvOrderDetails.SwipeEnded += (s, e) =>
            {
                // Skipping swipes without item data keeps the previous selection instead of
                // resetting it to null.
                if (e.ItemData != null)
                {
                    ViewModel.SelectedOrderDetail = (Models.OrderDetail)e.ItemData;
                }
            };
        }

        public OrderDetailPickingPageModel ViewModel
        {
            // BindingContext must be an OrderDetailPickingPageModel; any other type makes this
            // cast throw.
            get { return (OrderDetailPickingPageModel)BindingContext; }
        }
    }
}
