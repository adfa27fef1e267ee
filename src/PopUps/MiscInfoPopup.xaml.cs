/*
 * Shows and edits the note attached to one map pin, with the parent page holding the notes. The
 * pin's Tag text chooses the title, icon and placeholder. The number after the Tag's first space
 * indexes the parent's miscInfos, both to load the note and to save it. Each exit path calls the
 * parent's unselectPin.
 */
using BuckShot;

namespace BuckShot.PopUps {
public partial class MiscInfoPopup : Rg.Plugins.Popup.Pages.PopupPage {
    BasicMapPage ppage;
    Xamarin.Forms.GoogleMaps.Pin miscPin;

public MiscInfoPopup(BasicMapPage parentPage, Xamarin.Forms.GoogleMaps.Pin inPin) {
    InitializeComponent();
    ppage = parentPage;
    miscPin = inPin;
    // The checks run in this order, so a tag containing both "Water" and "Car" gets the water-hole
    // look.
    if (miscPin.Tag.ToString().Contains("Water")) {
        lblTitle.Text = "Water Hole Pin";
        imgPinIcon.Source = "WaterPin.png";
        txtComment.Placeholder = "Notes about water hole";
    } else if (miscPin.Tag.ToString().Contains("Car")) {
        lblTitle.Text = "Vehicle Pin";
        imgPinIcon.Source = "CarPin.png";
        txtComment.Placeholder = "Notes about vehicle";
    } else if (miscPin.Tag.ToString().Contains("Camp")) {
        lblTitle.Text = "Camp Pin";
        imgPinIcon.Source = "CampPin.png";
        txtComment.Placeholder = "Notes about camp";
    } else if (miscPin.Tag.ToString().Contains("Animal")) {
        lblTitle.Text = "Tracks Pin";
        imgPinIcon.Source = "AnimalPin.png";
        txtComment.Placeholder = "Notes about tracks";
    } else {
        lblTitle.Text = "Misc. Pin";
        imgPinIcon.IsVisible = false;
        txtComment.Placeholder = "Notes about location";
    }
    // Example: for the tag "Camp 3", IndexOf(" ") is 4 and Substring(5) is "3", so entry 3 is
    // read.
    if (!string.IsNullOrWhiteSpace(ppage.miscInfos[int.Parse(miscPin.Tag.ToString().Substring(miscPin.Tag.ToString().IndexOf(" ") + 1))])) {
        txtComment.Text = ppage.miscInfos[int.Parse(miscPin.Tag.ToString().Substring(miscPin.Tag.ToString().IndexOf(" ") + 1))];
    }
}

protected override void OnDisappearing() {
    ppage.unselectPin();
    base.OnDisappearing();
}

async void submitInfo(object sender, System.EventArgs e) {
    // Writes to the same slot the constructor read, before storeMarkers runs, so the stored
    // markers include the new note.
    ppage.miscInfos[int.Parse(miscPin.Tag.ToString().Substring(miscPin.Tag.ToString().IndexOf(" ") + 1))] = txtComment.Text;
    ppage.unselectPin();
    ppage.storeMarkers();
    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
}

async void deleteMisc(object sender, System.EventArgs e) {
    ppage.deleteMiscPin(miscPin);
    ppage.unselectPin();
    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
}

protected override bool OnBackButtonPressed() {
    ppage.unselectPin();
    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
    // Returning true stops the platform from handling the back press itself.
    return true;
}
}
}
