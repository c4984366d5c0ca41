/*
 * Code-behind for the log list page: when a tapped list row holds a DebugLog, it is handed to the
 * bound LogPageModel, which shows that log in an alert.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ALTALIX.Models;

namespace ALTALIX.Views.Log
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : BasePage
    {
        public LogPage()
        {
            InitializeComponent();
        }

        public LogPageModel ViewModel => (LogPageModel)BindingContext;

        //-------
        // Events
        //-------

        private void SlvLogs_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The pattern match skips taps whose item data is null or not a DebugLog, so PromptLog
            // only receives a log entry.
            if(e.ItemData != null && e.ItemData is DebugLog lLog)
            {
                ViewModel.PromptLog(lLog);
            }
        }
    }
}
