/*
 * Code-behind for an order-picking page that reloads orders through its bound page model whenever
 * the start-date or end-date picker loses focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALTALIX.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPickingPage : BasePage
    {
        public OrderPickingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if BindingContext is another type; if it is null, the unfocus handlers
        /// fail on the call.
        /// </summary>
        public OrderPickingPageModel ViewModel => (OrderPickingPageModel)BindingContext;

        private void DpStartDate_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.GetOrders();
        }

        private void DpEndDate_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.GetOrders();
        }
    }
}
