using Xamarin.Forms;

namespace ALTALIX.Views.Orders
{
    /// <summary>
    /// Defines the <see cref="OrderDetailViewBagsPage" />
    /// </summary>
    public partial class OrderDetailViewBagsPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrderDetailViewBagsPage"/> class.
        /// </summary>
        public OrderDetailViewBagsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the ViewModel
        /// </summary>
        public OrderDetailViewBagsPageModel ViewModel
        {
            // The cast throws if the binding context is another type, and yields null before one
            // is set.
            get { return (OrderDetailViewBagsPageModel)BindingContext; }
        }

        /// <summary>
        /// The OnBackButtonPressed
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool OnBackButtonPressed()
        {
            ViewModel.Back();
            // Returning true stops the platform's own back navigation, so only the page model
            // decides where to go.
            return true;
        }
    }
}
