/*
 * Xamarin.Forms page whose constructor loads its compiled XAML layout, and whose binding context
 * can be read back as a typed page model.
 */
using System;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ALTALIX.Models;
using ALTALIX.Controls;

namespace ALTALIX.Views.Stocktake
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakePage : BasePage
    {
        public StocktakePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if BindingContext holds another type, and
        /// yields null while unset.
        /// </summary>
        public StocktakePageModel ViewModel => (StocktakePageModel) BindingContext;

        void PAisle_SelectedIndexChanged(System.Object sender, System.EventArgs e) { }
    }
}
