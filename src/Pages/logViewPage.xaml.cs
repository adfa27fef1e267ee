/*
 * Shows the shared App.logList newest first and opens a detail page for the tapped entry. Each
 * entry is dated by shotDate, or by targetDate when shotDate still equals App.defaultDate. The
 * page passes itself to LogDetailPage, and refreshList re-sorts and rebinds the same shared list.
 */
using BuckShot.Models;
using Xamarin.Forms;

namespace BuckShot.Pages
{
    public partial class logViewPage : ContentPage
    {
        bool imperialEnabled = false;

        public logViewPage(bool imperialEnabled)
        {
            InitializeComponent();
            this.imperialEnabled = imperialEnabled;

            // Sorts the shared list in place, oldest first, and Reverse then puts it newest first.
            App.logList.Sort((x, y) => System.DateTime.Compare(x.shotDate == App.defaultDate ? x.targetDate :
                x.shotDate, y.shotDate == App.defaultDate ? y.targetDate : y.shotDate));
            App.logList.Reverse();
            logList.ItemsSource = App.logList;

            logList.ItemSelected += logList_ItemSelected;
        }

        public void refreshList()
		{
            // Clearing ItemsSource first makes assigning the same list instance rebind the view.
            logList.ItemsSource = null;
            App.logList.Sort((x, y) => System.DateTime.Compare(x.shotDate == App.defaultDate ? x.targetDate :
               x.shotDate, y.shotDate == App.defaultDate ? y.targetDate : y.shotDate));
            App.logList.Reverse();
            logList.ItemsSource = App.logList;
        }

        private void logList_ItemSelected(object sender, SelectedItemChangedEventArgs e) 
        {
            // Clearing the selection below raises this event again with nothing selected, which
            // this check ignores.
            if (logList.SelectedItem != null) 
            {
                App.selectedLog = (LoggingDisplay)e.SelectedItem; // add selected log to global variable so viewing page knows
                logList.SelectedItem = null; // Stop Highlighting item
                logList.Unfocus(); // Stop button from being active
                Navigation.PushAsync(new LogDetailPage(imperialEnabled, this));
            }
        }

        void goBack(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true marks the press as handled, so only the explicit PopAsync runs.
            return true;
        }
    }
}
