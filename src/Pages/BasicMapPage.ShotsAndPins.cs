/*
 * Handles the map page's shot, target and extra-pin actions and saves the page settings. A shot is
 * drawn at the camera target as a short red bearing line with distance dots along it, plus an end
 * pin when a shot distance is set. Each shot's pieces are stored in arrays at index shotCount - 1,
 * and a log entry is added when the subscription check passes. A kill pin either enters a linking
 * mode, where tapping a shot line picks the shot and linkLine then opens the target popup, or is
 * completed at once; the other pin types drop at the device's last known location. shotCount,
 * targetCount and miscCount index those arrays and are written to properties.txt under
 * App.semaphoreFile, which getStoredValues reads back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;
using Xamarin.Forms.GoogleMaps;

using Xamarin.Forms.Xaml;

using System.Runtime.CompilerServices;
using PCLStorage;
using Xamarin.Essentials;

namespace BuckShot
{
    public partial class BasicMapPage : ContentPage
    {
        //Show the menu page when clicked
        private void menuClicked(object sender, EventArgs e)
        {
            try
            {
                // backState is set before the popup opens. endFineCalibration is called the way an
                // event handler would be, with null sender and arguments.
                backState = "menu";                
                Navigation.PushPopupAsync(_slideMenuPopup);
                endFineCalibration(null, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private async void placeShot(object sender, EventArgs e)
        {
            // Snapshots the heading at the moment of the tap. addShot draws the line from
            // headingHolder, so the bearing stays fixed while a popup is open.
            headingHolder = heading;
            // Limited path: a free subscription whose start date is more than two days before
            // today. For example, a start three days ago is earlier than today minus two days, so
            // it lands here.
            if (App.userInfo.featureSet == App.freeSub && App.userInfo.startDate < DateTime.Today.AddDays(-2))
            {
                var answer = true;
                // addShot stores at shotCount - 1 and then increments, so shotCount > 1 means a
                // shot already exists. Only then is the user asked to replace it.
                if (shotCount > 1)
                {
                    answer = await DisplayAlert("Replace Shot", "Would you like to place this shot and delete your current shot?" + System.Environment.NewLine + "(For unlimited shots you can upgrade to a Pro subscription.)", "Yes", "No");
                }

                if (answer)
                {
                    if (shotPinEnabled)
                    {
                        try
                        {
                            backState = "shooting";
                            // The existing shots are cleared before the distance popup opens, so
                            // the limited path keeps at most one shot on the map.
                            await clearAll();
                            // The limited path reuses the _ShotDistPopup instance. The full path
                            // below builds a new ShotInfoPopup each time.
                            await Navigation.PushPopupAsync(_ShotDistPopup);

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                    else
                    {
                        // With shot pins off there is no distance to ask for, so the shot is drawn
                        // straight away.
                        addShot();
                    }
                }
            }
            else
            {
                if (shotPinEnabled)
                {
                    try
                    {

                        backState = "shooting";
                        // The popup gets this page so it can pass the entered details back.
                        await Navigation.PushPopupAsync(new ShotInfoPopup(this));

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                else
                {
                    addShot();
                }
            }
        }

        public async void addShot()
        {
            backState = "basic";
            // Three-decimal strings are for labels and messages only; for example, 45.12345
            // becomes "45.123". Full precision is kept in lat and lon.
            string latStr = map.CameraPosition.Target.Latitude.ToString("0.000");
            string lonStr = map.CameraPosition.Target.Longitude.ToString("0.000");
            double lat = map.CameraPosition.Target.Latitude;
            double lon = map.CameraPosition.Target.Longitude;
            Pin shotPin = new Pin
            {
                Tag = "start" + shotCount.ToString(),
                Type = PinType.SearchResult,
                Label = "Shot " + shotCount.ToString() + " (" + DateTime.Now.ToString("HH:mm:ss") + ")",
                Address = ("Lat: " + latStr + " Lon: " + lonStr),
                Position = new Position(lat, lon),
                Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", "ShotPin.png")),
                IsDraggable = false,
            };

         


            // A local copy lets the distance be set to -1 for the stored ShotInfo without changing
            // the shotDist field.
            double shotDistLocal = shotDist;
            string endPinTag = "end" + shotCount.ToString();
            // "hide" marks an end pin that is not shown, either because shot pins are off or the
            // distance is under 1.
            if (!shotPinEnabled || shotDist<1)
            {
                endPinTag = "hide";
            }
                
            // shotDist is in metres, matching the "m" label, and is divided by 1000 here; for
            // example, 250 m is passed as 0.25. The bearing is the heading plus declination.
            var calculatedPosition = calculatePosition(new Position(lat, lon), shotDistLocal / 1000, headingHolder + declination);
            Pin endPin = new Pin
            {
                Tag = endPinTag,
                Type = PinType.SearchResult,
                Label = "Shot " + shotCount.ToString() + " end " + "(" + shotDistLocal.ToString() + "m)",
                Address = ("Lat: " + calculatedPosition.Latitude.ToString("0.000") + " Lon: " + calculatedPosition.Longitude.ToString("0.000")),
                Position = calculatedPosition,
                Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", "ShotPin.png")),
                IsDraggable = false,
            };

            // The Tag holds the zero-based array index of this shot. The click handler,
            // incrementDots and refreshIncrements all read it back.
            Polyline line = new Polyline
            {
                StrokeColor = Color.Red,
                IsClickable = true,
                Tag = shotCount - 1,

            };

            line.Positions.Add(new Position(lat, lon));
            // The drawn line is one unit long: 1.60934 (one mile in kilometres) when imperial,
            // otherwise 1 (one kilometre).
            calculatedPosition = calculatePosition(new Position(lat, lon), imperialEnabled ? 1.60934 : 1, headingHolder + declination); 
            line.Positions.Add(calculatedPosition);

            line.IsClickable = true;
            line.Clicked += async (ls, le) =>
            {
                // Outside linking mode a tap offers delete or info. Inside linking mode it selects
                // this line as the shot to link a target to.
                if (!shotLinking)
                {
                    // The title is one-based, so tag 0 is shown as "Shot 1".
                    string action = await DisplayActionSheet("Shot " + (int.Parse(((Polyline)ls).Tag.ToString()) + 1).ToString(), "Close", "Delete Line", "Info");
                    if (action == "Delete Line")
                    {

                        //Delete line from map
                        map.Polylines.Remove(this.lines[int.Parse(((Polyline)ls).Tag.ToString())]);


                        // The end pin is removed even if it was never added because it was hidden.
                        map.Pins.Remove(this.endPins[int.Parse(((Polyline)ls).Tag.ToString())]);


                        // Removes every distance dot that incrementDots created for this line.
                        foreach ( var circle in circles[ int.Parse(((Polyline)ls).Tag.ToString()) ] )
                        {
                            map.Circles.Remove(circle);
                        }

                        //set items as deleted
                        this.active[int.Parse(((Polyline)ls).Tag.ToString())] = false;
                        // The shot is only flagged inactive, not removed from the arrays, so the
                        // indexes held by other shots stay valid.
                        await storeProperties();
                        await storeMarkers();
                    }
                    else if (action == "Info")
                    {
                        // Shows the message built for this shot: time and position, plus animal,
                        // location and comment when the subscription allows.
                        await DisplayAlert("Shot " + (int.Parse(((Polyline)ls).Tag.ToString()) + 1).ToString(), this.lineMessages[int.Parse(((Polyline)ls).Tag.ToString())], "Close");
                    }
                }

                else
                {
                    // Records which shot a new target will link to. The button text changes from
                    // "Don't Link", which linkLine restores, to "Link line".
                    linkedLineIndex = int.Parse(((Polyline)ls).Tag.ToString());
                    btnLinkLine.Text = "Link line";
                }
            };
            // The end pin is only shown for a positive distance. Otherwise -1 is stored as the
            // shot's distance in its ShotInfo.
            if (shotPinEnabled && shotDist > 0)
            {
                map.Pins.Add(endPin);
            }
            else
            {
                shotDistLocal = -1;
            }
                
            map.Polylines.Add(line);
            
            Console.WriteLine("Storing items in arrays at index: " + (shotCount - 1).ToString());
            // These arrays are indexed directly, so they must already be large enough for
            // shotCount - 1.
            this.endPins[(shotCount - 1)] = endPin;
            this.lines[(shotCount - 1)] = line;
            // The stored heading already includes declination. incrementDots reads it to place the
            // dots.
            this.headings[(shotCount - 1)] = headingHolder + declination;
            this.active[(shotCount - 1)] = true;

            lineMessages[shotCount - 1] = "Shot Time: " + DateTime.Now.ToString("HH:mm:ss") + System.Environment.NewLine + "Lat: " + latStr + " Lon: " + lonStr;
            // Animal, location and comment are added to the info text only for a paid
            // subscription, or within two days of the start date.
            if (App.userInfo.Subscripiton != App.freeSub || App.userInfo.startDate > DateTime.Today.AddDays(-2))
            {
                if(shotAnimal != null && shotAnimal != "") { lineMessages[shotCount-1] += System.Environment.NewLine + "Animal: " + shotAnimal; }
                if (shotLocation != null && shotLocation != "") { lineMessages[shotCount-1] += System.Environment.NewLine + "Location: " + shotLocation; }
                if (shotComment != null && shotComment != "") { lineMessages[shotCount-1] += System.Environment.NewLine + "Comment: " + shotComment; }
            }
            // Must run after headings[shotCount - 1] is stored, because incrementDots reads the
            // heading by the line's tag.
            incrementDots(line);


            // completeTarget later reads this entry's logID and animal when a target is linked to
            // this shot.
            var shotInfo = new Models.ShotInfo(lat, lon, headingHolder + declination, shotDistLocal, DateTime.Now, shotAnimal, shotLocation, shotComment, -1);
            var logInfo = new Models.LoggingDisplay(-1, shotCount - 1, lat, lon, DateTime.Now, shotDist, headingHolder + declination, shotAnimal, shotLocation, shotComment, -1, -1, -1, -1, App.defaultDate, "", "", false);
            
            shotInfos[(shotCount -1)] = shotInfo;
            
            //logic to check if we should be saving the log
            if (App.userInfo.featureSet != App.freeSub || App.userInfo.startDate > DateTime.Today.AddDays(-2))
            {
                App.logList.Add(logInfo);
            }

            // Incremented only after every array slot for this shot is filled, since they all use
            // shotCount - 1.
            shotCount++;

            

            // Both are saved after the increment, so the saved shotCount already counts the new
            // shot.
            await storeMarkers();
            await storeProperties();
        }

        public void setBearingToHeading()
        {
            // Keeps the current target, zoom and tilt, and rotates the map to the true heading:
            // heading plus declination.
            var cp = new CameraPosition(map.CameraPosition.Target, (map.CameraPosition.Zoom), heading + declination, map.CameraPosition.Tilt);
            map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cp));
            Console.WriteLine("After bearing zoom is " + map.CameraPosition.Zoom.ToString());
        }

        private async void placeTarget(object sender, EventArgs e)
        {
            // The camera target is kept as the fallback position, used when no device location is
            // available.
            tarNumLat = map.CameraPosition.Target.Latitude;
            tarNumLon = map.CameraPosition.Target.Longitude;

            if (selectedPintype == "Kill")
            {
                // Syncing is held off while a kill target is placed. completeTarget sets canSync
                // back to true at its end; in linking mode that happens only once completeTarget
                // runs.
                canSync = false;
                //logic to check if we should be saving the log
                if (App.userInfo.featureSet != App.freeSub || App.userInfo.startDate > DateTime.Today.AddDays(-2))
                {
                    // A paid or trial user first picks a shot line to link. Otherwise the target
                    // is placed immediately without a link.
                    await linkToShot();
                }
                else
                {
                    completeTarget();
                }
                
            }
            else
            {
                placeAdditionalPin();
            }
        }

        /// <summary>
        /// Drops a draggable pin of the selected type at the last known device location. If there
        /// is none, or the lookup throws, it uses tarNumLat/tarNumLon.
        /// </summary>
        public async void placeAdditionalPin()
        {
            string latStr = tarNumLat.ToString("0.000");
            string lonStr = tarNumLon.ToString("0.000");

            Position fallbackPosition = new Position(tarNumLat, tarNumLon);

            try
            {
                var geoLocation = await Geolocation.GetLastKnownLocationAsync();

                if (geoLocation != null)
                {
                    fallbackPosition = new Position(geoLocation.Latitude, geoLocation.Longitude);
                    latStr = geoLocation.Latitude.ToString("0.000");
                    lonStr = geoLocation.Longitude.ToString("0.000");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            Pin miscPin = new Pin
            {
                Tag = selectedPintype + " " + miscCount,
                Type = PinType.SearchResult,
                Label = string.Empty,
                Position = fallbackPosition,
                Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", selectedPintype + "Pin.png")),

            };

            miscPin.IsDraggable = true;
            miscPins[miscCount] = miscPin;
            miscCount++;
            map.Pins.Add(miscPin);
            // The type is reset so the next placement defaults to a kill pin.
            selectedPintype = "Kill";
            storeProperties();
            storeMarkers();
        }

        /// <summary>
        /// Builds the kill/target pin and its TargetInfo, and logs it. It links the target to
        /// linkedLineIndex when that is 0 or more.
        /// </summary>
        public async void completeTarget()
        {
            btnPinTypes.IsVisible = false;
            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            // The pin selector stays hidden while the target is built. Afterwards only btnPinTypes
            // is shown again.
            BoxPinSelector.IsVisible = false;

            string latStr = tarNumLat.ToString("0.000");
            string lonStr = tarNumLon.ToString("0.000");

            Position fallbackPosition = new Position(tarNumLat, tarNumLon);
            try
            {
                var geoLocation = await Geolocation.GetLastKnownLocationAsync();

                if (geoLocation != null)
                {
                    fallbackPosition = new Position(geoLocation.Latitude, geoLocation.Longitude);
                    // The target coordinates are overwritten so TargetInfo and the log record the
                    // device position rather than the camera target.
                    tarNumLat = fallbackPosition.Latitude;
                    tarNumLon = fallbackPosition.Longitude;
                    latStr = geoLocation.Latitude.ToString("0.000");
                    lonStr = geoLocation.Longitude.ToString("0.000");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            Pin targetPin = new Pin
            {
                Tag = "Target " + targetCount.ToString(),
                Type = PinType.SearchResult,
                Label = "Target " + targetCount.ToString() + " (" + DateTime.Now.ToString("HH:mm:ss") + ")",
                Address = ("Lat: " + latStr + " Lon: " + lonStr),
                Position = fallbackPosition,
                Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", "KillPin.png")),
            };
            // Animal and comment are added to the label only for a paid subscription, or within
            // two days of the start date.
            if (App.userInfo.Subscripiton != App.freeSub || App.userInfo.startDate > DateTime.Today.AddDays(-2))
            {
                if (targetAnimal != "")
                {
                    targetPin.Label += System.Environment.NewLine + "Animal: " + targetAnimal;
                }
                if (targetComment != "")
                {
                    targetPin.Label += System.Environment.NewLine + "Comment: " + targetComment;
                }
            }

            Console.WriteLine("Change effected");
            targetPin.IsDraggable = false;
            // Targets use the same pattern as shots: stored at targetCount - 1 before targetCount
            // is incremented.
            targetPins[(targetCount - 1)] = targetPin;

            var targetInfo = new Models.TargetInfo(this.linkedLineIndex, this.tarNumLat, this.tarNumLon, targetCount, DateTime.Now, this.targetAnimal, targetComment);
            targetInfos[targetCount - 1] = targetInfo;            
            
            if (linkedLineIndex > -1)
            {
                //check if the new target can attach to the existing log, if not attach the target
                Console.WriteLine("Adding log with target linked to shot");
                if (!App.updateLog((shotInfos[linkedLineIndex].logID==-1 ? linkedLineIndex : shotInfos[linkedLineIndex].logID), -1, targetCount - 1, tarNumLat, tarNumLon, DateTime.Now, targetAnimal, targetComment))
                {
                //add the new target to the logging list if it cant be added to an existing log
                    Console.WriteLine("Adding log with only target");
                    // The shot fields are filled with -1, empty strings and App.defaultDate, so
                    // this entry carries only the target's data.
                    var logInfo1 = new Models.LoggingDisplay(-1, -1, -1, -1, App.defaultDate, -1, -1, "", "", "", -1, targetCount - 1, tarNumLat, tarNumLon, DateTime.Now, targetAnimal, targetComment, false);
                    if (App.userInfo.featureSet != App.freeSub || App.userInfo.startDate > DateTime.Today.AddDays(-2))
                    {
                        App.logList.Add(logInfo1);
                    }
                }
            }
            else
            {
                //add the new target to the logging list if it cant be added to an existing log
                Console.WriteLine("Adding log with only target");
                var logInfo = new Models.LoggingDisplay(-1, -1, -1, -1, App.defaultDate, -1, -1, "", "", "", -1, targetCount - 1, tarNumLat, tarNumLon, DateTime.Now, targetAnimal, targetComment, false);

                //logic to check if we should be saving the log
                if (App.userInfo.featureSet != App.freeSub || App.userInfo.startDate > DateTime.Today.AddDays(-2))
                {
                    App.logList.Add(logInfo);
                }
            }

            targetCount++;
            
            map.Pins.Add(targetPin);

            // Cleared so the next target starts with no animal or comment.
            targetAnimal = "";
            targetComment = "";

            storeMarkers();
            storeProperties();

            btnPinTypes.IsVisible = true;
            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;

            canSync = true;
        }

        
        /// <summary>
        /// Enters linking mode. The linked index is reset to -1 and shotLinking is set, so a tap on
        /// a line selects it. Every other control is hidden, leaving only the link button and its
        /// shadow.
        /// </summary>
        async Task linkToShot()
        {
            
            linkedLineIndex = -1;
            targetAnimal = "";
            targetComment = "";
            shotLinking = true;

            btnLinkLine.IsVisible = true;

            //change buttons
            btnNavigationMode.IsVisible = false;
            btnShotMode.IsVisible = false;
            btnPlaceTarget.IsVisible = false;
            btnViewAll.IsVisible = false;

            btnLinkLineShadow.IsVisible = true;
            btnNavigationModeShadow.IsVisible = false;
            btnShotModeShadow.IsVisible = false;
            btnPlaceTargetShadow.IsVisible = false;
            btnViewAllShadow.IsVisible = false;

            btnMenu.IsVisible = false;
            btnPlaceShot.IsVisible = false;
            btnPlaceShotShadow.IsVisible = false;
            btnDeletePin.IsVisible = false;
            btnDeletePinShadow.IsVisible = false;
            
        }

        /// <summary>
        /// Leaves linking mode and restores the controls. navigationEnabled decides whether the
        /// target/view-all buttons or the place-shot button return. It then opens the target popup.
        /// </summary>
        async void linkLine(object sender, EventArgs e)
        {
            shotLinking = false;
            // Restores the label shown while no line is selected. A line tap changes it to "Link
            // line".
            btnLinkLine.Text = "Don't Link";
            btnLinkLine.IsVisible = false;
            btnLinkLineShadow.IsVisible = false;

            btnNavigationMode.IsVisible = true;
            btnNavigationModeShadow.IsVisible = true;
            btnShotMode.IsVisible = true;
            btnShotModeShadow.IsVisible = true;

            if (navigationEnabled)
            {
                btnViewAll.IsVisible = true;
                btnViewAllShadow.IsVisible = true;
                btnPlaceTarget.IsVisible = true;
                btnPlaceTargetShadow.IsVisible = true;
            }
            else
            {
                btnPlaceShot.IsVisible = true;
                btnPlaceShotShadow.IsVisible = true;
            }
            
            btnMenu.IsVisible = true;

            string linkedAnimal = "";
            // When no line was tapped the index is still -1 from linkToShot, so the popup starts
            // with an empty animal.
            if (linkedLineIndex > -1)
                linkedAnimal = shotInfos[linkedLineIndex].animal;
            else
                linkedAnimal = "";
            await Navigation.PushPopupAsync(new PopUps.TargetInfoPopup(this, linkedAnimal));
        }

        private async void viewAll(object sender, EventArgs e)
        {
            // Scrolling is turned off while the camera is fitted, and turned back on at the end.
            map.UiSettings.ScrollGesturesEnabled = false;
            List<Position> viewList = new List<Position>();
            //lines

            foreach (Polyline line in map.Polylines)
            {
                foreach (Position pos in line.Positions)
                {
                    viewList.Add(pos);
                }
            }

            if (viewList.Count > 0)
            {
                viewList.Add(map.CameraPosition.Target);
                var bounds = Bounds.FromPositions(viewList);
                // The bounds are padded by 50 and animated over 50 milliseconds.
                await map.AnimateCamera(CameraUpdateFactory.NewBounds(bounds, 50), TimeSpan.FromMilliseconds(50));
                // After the fit, the map is rotated back to the true heading.
                setBearingToHeading();
            }

            map.UiSettings.ScrollGesturesEnabled = true;
        }


        /// <summary>
        /// Each type handler sets selectedPintype before calling placeAdditionalPin, which reads it
        /// for the tag and icon. It then hides the selector.
        /// </summary>
        private async void setWaterPin(object sender, EventArgs e)
        {
            selectedPintype = "Water";
            placeAdditionalPin();

            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;
        }
        private async void setCarPin(object sender, EventArgs e)
        {
            selectedPintype = "Car";
            placeAdditionalPin();

            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;
        }
        private async void setCampPin(object sender, EventArgs e)
        {
            selectedPintype = "Camp";
            placeAdditionalPin();

            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;
        }

        private async void setAnimalPin(object sender, EventArgs e)
        {
            selectedPintype = "Animal";
            placeAdditionalPin();

            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;
        }

        /// <summary>
        /// A kill pin goes through placeTarget, which captures the camera target and runs the
        /// linking or direct kill flow.
        /// </summary>
        private async void setKillPin(object sender, EventArgs e)
        {
            selectedPintype = "Kill";
            // The target button's text is set for the kill pin flow before placeTarget runs.
            btnPlaceTarget.Text = "Drop Kill Pin";
            
            placeTarget(null, null);
            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;
        }



        private async void pinTypesClicked(object sender, EventArgs e)
        {
            // The animal button's visibility serves as the open or closed state of the whole pin
            // selector.
            if (btnAnimalPin.IsVisible)
            {
                btnAnimalPin.IsVisible = false;
                btnCampPin.IsVisible = false;
                btnCarPin.IsVisible = false;
                btnKillPin.IsVisible = false;
                btnWaterPin.IsVisible = false;
                BoxPinSelector.IsVisible = false;
            }
            else
            {
                btnAnimalPin.IsVisible = true;
                btnCampPin.IsVisible = true;
                btnCarPin.IsVisible = true;
                btnKillPin.IsVisible = true;
                btnWaterPin.IsVisible = true;
                BoxPinSelector.IsVisible = true;
            }
        }

        public async void deleteMiscPin(Pin inPin)
        {
            map.Pins.Remove(inPin);
            // The index is the text after the first space in the tag; for example, "Water 3" gives
            // 3. Slots are set to null rather than removed, so other indexes stay valid.
            miscPins[int.Parse(inPin.Tag.ToString().Substring(inPin.Tag.ToString().IndexOf(" ") + 1))] = null;
            miscInfos[int.Parse(inPin.Tag.ToString().Substring(inPin.Tag.ToString().IndexOf(" ") + 1))] = null;
            storeMarkers();
            storeProperties();
        }

        private async void deletePin(object sender, EventArgs e)
        {
            // The tag is set to "hide", the same marker used for end pins that are not shown,
            // before the pin is removed.
            map.SelectedPin.Tag = "hide";
            map.Pins.Remove(map.SelectedPin);
            
            storeMarkers();
            storeProperties();
        }

        private void incrementDots(Polyline ln)
        {

            Console.WriteLine("In increment dots");
            // unitval is the line length in metres: 1609 for a mile, 1000 for a kilometre.
            double unitval = imperialEnabled ? 1609 : 1000;
            Console.WriteLine("Unitval = " + unitval.ToString());

            int index = (int)ln.Tag;
            Console.WriteLine("index = " + index.ToString());
            double increment = this.markerIncrement;

            Console.WriteLine("markerIncrement = " + markerIncrement.ToString());

            Console.WriteLine("Circle array length = " + ((int)(unitval / increment)).ToString());

            // Dot count is unitval / increment, truncated. For example, metric with
            // markerIncrement 100 gives 10 dots, at 0.1, 0.2, up to 1.0 km along the heading. Any
            // earlier array for this index is replaced, so refreshIncrements removes the old
            // circles first.
            circles[index] = new Circle[(int)(unitval / increment)];

            for (int i = 0; i < circles[index].Length; i++)
            {
                var dot = new Circle();
                dot.Center = calculatePosition(new Position(ln.Positions[0].Latitude, ln.Positions[0].Longitude), (1 + i) * increment / unitval, headings[index]);
                // Each dot is a filled red circle with a radius of 5 metres.
                dot.Radius = new Distance(5.0);
                dot.FillColor = Xamarin.Forms.Color.Red;
                dot.StrokeColor = Xamarin.Forms.Color.Red;
                dot.StrokeWidth = 0f;
                circles[index][i] = dot;
                map.Circles.Add(dot);
            }

        }


        /// <summary>
        /// Rebuilds the dots for every line still on the map, so a change to markerIncrement or
        /// imperialEnabled takes effect. Deleted lines are no longer in map.Polylines, so they are
        /// skipped.
        /// </summary>
        public void refreshIncrements()
        {
            Console.WriteLine("Started refresh increments");
            foreach (Polyline ln in map.Polylines)
            {
                int index = (int)ln.Tag;
                Console.WriteLine("index from tag " + index.ToString());

                //first remove all circles
                foreach (Circle dot in circles[index])
                {
                    map.Circles.Remove(dot);
                }

                //Now add the back in
                incrementDots(ln);
            }

        }



        /// <summary>
        /// Returns null when the file does not exist. Otherwise it returns the file's full text.
        /// </summary>
        public async Task<string> ReadFileContent(string fileName, IFolder rootFolder)
        {
            ExistenceCheckResult fileExist =
                      await rootFolder.CheckExistsAsync(fileName);

            string fileText = null;
            if (fileExist == ExistenceCheckResult.FileExists)
            {
                // retrieve the file, then read its contents
                IFile file = await rootFolder.GetFileAsync(fileName);
                fileText = await file.ReadAllTextAsync();
            }

            return fileText;
        }

        /// <summary>
        /// Loads the saved settings from BuckShot/properties.txt under App.semaphoreFile. If
        /// parsing as the current format throws, the file is re-read as oldProperties and miscCount
        /// starts at 0. The semaphore is released in finally on both paths.
        /// </summary>
        async Task getStoredValues()
        {
            var rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            var buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);


            if (await buckshotFolder.CheckExistsAsync("properties.txt") == ExistenceCheckResult.FileExists)
            {
                await App.semaphoreFile.WaitAsync();
                try
                {
                    var fileContents = await ReadFileContent("properties.txt", buckshotFolder);
                    
                    var tempStoredProperties = JsonConvert.DeserializeObject<properties>(fileContents);
                    //get variables in order
                    declination = tempStoredProperties.declination;
                    activeRotate = tempStoredProperties.activeRotate;
                    markerIncrement = tempStoredProperties.markerIncrement;
                    shotCount = tempStoredProperties.shotCount;
                    shotPinEnabled = tempStoredProperties.shotPinEnabled;
                    targetCount = tempStoredProperties.targetCount;
                    hintShown = tempStoredProperties.hintShown;
                    imperialEnabled = tempStoredProperties.imperialEnabled;
                    // The saved navigation flag is applied negated. toggleNavigation runs only
                    // after every field is set, so it sees the loaded values.
                    navigationEnabled  = !tempStoredProperties.navigationEnabled;
                    miscCount = tempStoredProperties.miscCount;
                    toggleNavigation();
                }
                catch
                {
                    //if it fails it will be an old config
                    var fileContents = await ReadFileContent("properties.txt", buckshotFolder);
                    var tempStoredProperties = JsonConvert.DeserializeObject<oldProperties>(fileContents);
                    //get variables in order
                    declination = tempStoredProperties.declination;
                    activeRotate = tempStoredProperties.activeRotate;
                    markerIncrement = tempStoredProperties.markerIncrement;
                    shotCount = tempStoredProperties.shotCount;
                    shotPinEnabled = tempStoredProperties.shotPinEnabled;
                    targetCount = tempStoredProperties.targetCount;
                    hintShown = tempStoredProperties.hintShown;
                    imperialEnabled = tempStoredProperties.imperialEnabled;
                    navigationEnabled = !tempStoredProperties.navigationEnabled;
                    miscCount = 0;
                    toggleNavigation();
                }
                finally
                {
                    App.semaphoreFile.Release();
                }

            }
            else
            {
                // With no saved file, the current in-memory values are written to create it. This
                // runs outside the lock because storeProperties takes the semaphore itself.
                await storeProperties();
                
            }
            
        }

        

        /// <summary>
        /// Writes the whole settings set as JSON, replacing the previous file. Errors are only
        /// logged, and the semaphore is released in finally, so a failed write does not block later
        /// reads or writes.
        /// </summary>
        public async Task storeProperties()
        {

            await App.semaphoreFile.WaitAsync();
            try
            {
                var rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
                var buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);
                // ReplaceExisting discards the old contents, so the file only ever holds the
                // latest snapshot.
                IFile file = await buckshotFolder.CreateFileAsync("properties.txt",
                        PCLStorage.CreationCollisionOption.ReplaceExisting);
                var tempData = new properties { declination = this.declination, activeRotate = this.activeRotate, markerIncrement = this.markerIncrement, navigationEnabled=this.navigationEnabled, shotCount = this.shotCount, shotPinEnabled = this.shotPinEnabled, targetCount = this.targetCount, hintShown = this.hintShown, imperialEnabled = this.imperialEnabled, miscCount = this.miscCount};

                var serializedProperties = JsonConvert.SerializeObject(tempData);

                await file.WriteAllTextAsync(serializedProperties);
            }
            catch (Exception e) {
                Console.WriteLine("Failed to store stocktake");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);

            }
            finally
            {
                App.semaphoreFile.Release();
            }

            

        }



    }
}
