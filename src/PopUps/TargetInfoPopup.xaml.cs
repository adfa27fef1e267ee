/*
 * Collects or shows an animal name and comment for a target on a parent map page. The two-argument
 * constructor opens an editable form, and submitting it copies the text into the parent's target
 * fields and calls completeTarget. The three-argument constructor shows existing values read-only
 * with only a Done button. Cancel, back and Done set the parent's canSync to true, view-mode
 * closes also unselect the pin, and every close pops all popups.
 */
using BuckShot.PopUps;

using System;
using Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.Http;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;


namespace BuckShot.PopUps
{
    public partial class TargetInfoPopup : PopupPage
    {
        BasicMapPage ppage;
        /// <summary>
        /// True selects view mode and false selects new-target entry in every handler.
        /// </summary>
        bool isUpdate;

        public TargetInfoPopup(BasicMapPage parentPage, string animal)
        {
            InitializeComponent();
            isUpdate = false;
            ppage = parentPage;

            if (animal != "")
                txtAnimal.Text = animal;

            // Background taps are ignored, so the popup closes only through the buttons or back,
            // which reset the parent's state.
            CloseWhenBackgroundIsClicked = false;
        }

        public TargetInfoPopup(BasicMapPage parentPage, string animal, string comment)
        {
            InitializeComponent();
            isUpdate = true;
            ppage = parentPage;

            if (animal != "")
                txtAnimal.Text = animal;

            if (comment != "")
                txtComment.Text = comment;

            txtAnimal.IsReadOnly = true;
            txtComment.IsReadOnly = true;
            btnCancel.IsVisible = false;

            btnSubmit.Text = "Done";

            CloseWhenBackgroundIsClicked = false;
        }

        async void submitInfo(object sender, EventArgs e)
        {
            
            if (!isUpdate)
            {
                // Null text becomes an empty string, so the parent never receives null.
                ppage.targetAnimal = txtAnimal.Text == null ? "" : txtAnimal.Text;
                ppage.targetComment = txtComment.Text == null ? "" : txtComment.Text;

                ppage.completeTarget();
            }
            else
            {
                ppage.canSync = true;
                ppage.unselectPin();
            }
             await PopupNavigation.Instance.PopAllAsync(true);
        }

        async void cancelTarget(object sender, EventArgs e)
        {
            if (isUpdate)
            {
                ppage.unselectPin();
            }
            ppage.canSync = true;
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            if (isUpdate)
            {
                ppage.unselectPin();
            }
            ppage.canSync = true;
            Navigation.PopAllPopupAsync(true);
            // Returning true stops the default back navigation, because the popups are already
            // being popped.
            return true;
        }
    }
}
