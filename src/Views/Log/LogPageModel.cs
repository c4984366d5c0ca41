/*
 * Backs the log page. Init loads the stored debug logs from the SQLite database into the bound
 * Logs collection. ClearCommand deletes past logs from the database and then empties that same
 * collection. PromptLog shows one log's message in an alert.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ALTALIX.Views.Log
{
    public class LogPageModel : BasePageModel
    {
        //----------------
        // Public Members
        //----------------

        public ObservableCollection<Models.DebugLog> Logs
        {
            get { return m_ocLogs; }

            set
            {
                m_ocLogs = value;

                // Replacing the whole collection needs this notice so bindings switch to the new
                // instance; adds and removals inside it are announced by the collection itself.
                RaisePropertyChanged("Logs");
            }
        }

        //-----------------
        // Private Members
        //-----------------

        private ObservableCollection<Models.DebugLog> m_ocLogs= new ObservableCollection<Models.DebugLog>();

        //----------
        // Commands
        //----------

        public Command ClearCommand { get; }

        //---------
        // Methods
        //---------

        public LogPageModel()
        {
            ClearCommand = new Command(Clear);
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            try
            {
                var llogs = await Models.DebugLog.GetDebugLogs(SQLiteDatabase);

                Logs = new ObservableCollection<Models.DebugLog>(llogs);
            }
            catch(Exception ex)
            {
                // Load failures go to ManageExceptions with a message rather than leaving this
                // async void method unhandled.
                await ManageExceptions(ex, "An error has occured!");
            }
        }
        
        private async void Clear()
        {
            await Models.DebugLog.DeletePastLogs(SQLiteDatabase);

            // Emptying the existing collection in place updates the bound list without assigning a
            // new Logs instance.
            Logs.Clear();
        }

        public void PromptLog(Models.DebugLog lLog)
        {
            CoreMethods.DisplayAlert("Log", lLog.Message(), "Ok");
        }
    }
}
