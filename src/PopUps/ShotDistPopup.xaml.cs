/*
 * Lets the user pick a shot distance, converts yards to metres when the parent page is imperial,
 * stores the result on that page and calls its addShot before closing all popups; cancel and back
 * store -1 instead.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BuckShot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShotDistPopup
    {
        private BasicMapPage ppage;

        public ShotDistPopup(BasicMapPage parentPage)
        {
            InitializeComponent();

            ppage = parentPage;
            if (ppage.imperialEnabled)
            {
                lblDistance.Text = "Shot Distance (yd)";
            }
            else
            {
                lblDistance.Text = "Shot Distance (m)";
            }

            // Keeps the popup from closing without going through a handler that calls addShot.
            CloseWhenBackgroundIsClicked = false;
            List<int> data = new List<int>();
            // Offers 99 choices, from 20 to 1000 in steps of 10, in the page's display unit.
            for (int x = 20; x <= 1000; x += 10)
            {
                data.Add(x);
            }

            distancePicker.ItemsSource = data;

            distancePicker.SelectedItem = 100;
        }

        async void submitDist(object sender, EventArgs e)
        {
            if (ppage.imperialEnabled)
            {
                // Dividing by 1.0936 turns yards into metres, truncated: 100 yd gives 91.44,
                // stored as 91.
                ppage.shotDist = (int)((int)distancePicker.SelectedItem / 1.0936);
            }
            else { ppage.shotDist = (int)distancePicker.SelectedItem; }

            ppage.addShot();

            await PopupNavigation.Instance.PopAllAsync();
        }

        async void cancelPin(object sender, EventArgs e)
        {
            // -1 tells addShot that no distance was chosen.
            ppage.shotDist = -1;
            ppage.addShot();
            await PopupNavigation.Instance.PopAllAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            ppage.shotDist = -1;
            ppage.addShot();
            base.Navigation.PopAllPopupAsync();
            return true;
        }
    }
}
