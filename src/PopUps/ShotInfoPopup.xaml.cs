/*
 * Collects a shot's distance, animal, location and comment in a popup that stays open when the
 * background is tapped, then writes them into the parent map page's public fields and calls its
 * addShot. Distance is picked from a fixed list in yards or metres per the parent's imperial
 * setting and always stored in metres. Cancel and back both set shotDist to -1 before closing
 * every popup.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Animations;
using Acr.UserDialogs;

namespace BuckShot
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ShotInfoPopup : PopupPage
    {
        /// <summary>
        /// Parent page whose shot fields this popup fills and whose addShot it triggers.
        /// </summary>
        BasicMapPage ppage;

		public ShotInfoPopup (BasicMapPage parentPage)
		{
            InitializeComponent ();

            ppage = parentPage;

            if (ppage.imperialEnabled)
            {
                lblDistance.Text = "Shot Distance (yd)";
            }
            else
            {
                lblDistance.Text = "Shot Distance (m)";
            }

            //disable closing by tap on background
            this.CloseWhenBackgroundIsClicked = false;

            //populate picker display with distances
            var distances = new List<int>();
            // Yields 20, 30, …, 1000: 99 picker entries, in the unit named by the label.
            for (int i = 20; i <= 1000; i=i+10)
            {
                distances.Add(i);
            }
            this.distancePicker.ItemsSource = distances;
		}

        private async void submitInfo(object sender, EventArgs e)
        {
            // SelectedIndex is -1 until a distance is picked, so submission is blocked.
            if (this.distancePicker.SelectedIndex >= 0)
            {
                if (ppage.imperialEnabled)
                {
                    // Yards to metres, truncated: 100 yd / 1.0936 = 91.44, stored as 91.
                    ppage.shotDist = (int)((int)this.distancePicker.SelectedItem / 1.0936);
                }
                else
                {
                    ppage.shotDist = (int)this.distancePicker.SelectedItem;
                }

                // Empty or null text is stored as "" so these fields never hold null.
                ppage.shotAnimal = String.IsNullOrEmpty(this.txtAnimal.Text) ? "" : this.txtAnimal.Text; 
                ppage.shotLocation = String.IsNullOrEmpty(this.txtLocation.Text) ? "" : this.txtLocation.Text;
                ppage.shotComment = String.IsNullOrEmpty(this.txtComment.Text) ? "" : this.txtComment.Text;
                ppage.addShot();
                await PopupNavigation.Instance.PopAllAsync();
            }
            else
            {
                await DisplayAlert("No shot distance", "Please enter a shot distance to submit shot.", "Ok");
            }
        }

        private async void cancelShot(object sender, EventArgs e)
        {
            // -1 marks no distance; addShot is not called on this path.
            ppage.shotDist = -1;
            await PopupNavigation.Instance.PopAllAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            ppage.shotDist = -1;
            // This path does call addShot, with shotDist -1; returning true consumes the back
            // press.
            ppage.addShot();
            Navigation.PopAllPopupAsync();
            return true;
        }
    }
    
}
