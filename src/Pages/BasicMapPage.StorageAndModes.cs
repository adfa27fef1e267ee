/*
 * Saves the map page's pins, shot lines and logs as JSON files in a local "BuckShot" folder,
 * rebuilds them on load, and switches the page between navigation, shot and calibration layouts.
 * getStoredMarkers reads markers.txt and recreates Pin and Polyline objects in the page's arrays.
 * It puts the active ones on the map and then loads the two log lists. storeMarkers goes the other
 * way: it copies pins through convertToInfo and then calls storeLogs, so every marker save also
 * rewrites logs.txt and delLogs.txt. calculatePosition projects a point along a bearing, and
 * unitSwitch uses it to redraw lines at a new length.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json;
using PCLStorage;
using BuckShot.Models;
using Rg.Plugins.Popup.Extensions;


namespace BuckShot
{
    public partial class BasicMapPage : ContentPage
    {
        //For these storage functions, I used the following articles:
        //https://blog.xamarin.com/xamarin-forms-can-do-file-io/
        //https://devblogs.microsoft.com/xamarin/working-with-files-in-xamarin-forms-shared-code/
        // and StackOverflow in general.
        //The general idea here is to have a local savefile that is updated as necessary, which
        //consists of the locations of various pins, and the array of lines connecting them.
        //There might be a bit of duplicate functionality in here, since it basically copies the logStorage methods
        //for various reasons.
        private async Task getStoredMarkers()
        {

            //Create the folder we need
            IFolder buckshotFolder = await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);

            //Check that the file exists
            if (await buckshotFolder.CheckExistsAsync("markers.txt") == ExistenceCheckResult.FileExists)
            {

                //Read the text from the file
                String markerStorageJson = await ReadFileContent("markers.txt", buckshotFolder);

                //Deserialize the object we stored, so that we can recreate the positions of the pins and lines
                markerStorage markerStorage = JsonConvert.DeserializeObject<markerStorage>(markerStorageJson);

                // The text is deserialized first, but the pins and lines are rebuilt only when it
                // is longer than five characters. Shorter text skips both the restore and
                // refreshIncrements.
                if (markerStorageJson.Length >5)
                {
                    // Any exception while rebuilding ends the remaining restore steps and is only
                    // written to the console. Array slots filled before the failure keep their new
                    // values, and refreshIncrements below still runs.
                    try
                    {
                        //Place all the pins
                        for (int i = 0; i < shotCount - 1; i++)
                        {
                            // Shot end pins cover indexes 0 to shotCount - 2. A null stored entry
                            // throws here and ends the restore. The icon is rebuilt from the
                            // ShotPin image because PinInfo carries no icon.
                            endPins[i] = new Pin
                            {
                                Tag = markerStorage.endPins[i].Tag,
                                Type = PinType.Place,
                                Label = markerStorage.endPins[i].Label,
                                Address = markerStorage.endPins[i].Address,
                                Position = markerStorage.endPins[i].Position,
                                Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", "ShotPin.png"))

                            };
                            // End pins are not added to the map yet. The loop over active further
                            // down decides which ones appear.
                            endPins[i].IsDraggable = false;
                        }

                        //place targetPins
                        for (int i = 0; i < targetCount - 1; i++)
                        {
                            // Target pins use the same index range pattern (0 to targetCount - 2)
                            // and get the KillPin image.
                            targetPins[i] = new Pin
                            {
                                Tag = markerStorage.targetPins[i].Tag,
                                Type = PinType.Place,
                                Label = markerStorage.targetPins[i].Label,
                                Address = markerStorage.targetPins[i].Address,
                                Position = markerStorage.targetPins[i].Position,
                                Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", "KillPin.png"))

                            };
                            // Target pins are added later, and only when their tag is not "hide".
                            targetPins[i].IsDraggable = false;
                        }

                        //place misc pins
                        for (int i = 0; i < miscCount; i++)
                        {
                            // Null slots are skipped, so the misc arrays can have gaps. Unlike end
                            // and target pins, misc pins go straight onto the map and stay
                            // draggable.
                            if (markerStorage.miscPins[i] != null)
                            {
                                // The icon file name is the tag's text before its first space plus
                                // "Pin.png". For example, a tag of "Camp 3" gives "CampPin.png". A
                                // tag with no space makes IndexOf return -1, Substring throws, and
                                // the outer catch ends the restore.
                                miscPins[i] = new Pin
                                {
                                    Tag = markerStorage.miscPins[i].Tag,
                                    Type = PinType.Place,
                                    Label = markerStorage.miscPins[i].Label,
                                    Position = markerStorage.miscPins[i].Position,
                                    Icon = BitmapDescriptorFactory.FromView(new Custom.BindingPinView("", markerStorage.miscPins[i].Tag.Substring(0,markerStorage.miscPins[i].Tag.IndexOf(" ")) + "Pin.png"))

                                };
                                miscPins[i].IsDraggable = true;
                                map.Pins.Add(miscPins[i]);
                                // The misc info at the same index is restored only for non-null
                                // pins, so the two arrays stay aligned by index.
                                miscInfos[i] = markerStorage.miscInfos[i];
                            }
                        }

                        //Place the lines
                        for (int i = 0; i < shotCount - 1; i++)
                        {

                            // The Tag holds the array index. Every click handler parses it back to
                            // find the matching entries in lines, endPins, circles, active,
                            // headings and lineMessages.
                            lines[i] = new Polyline
                            {
                                StrokeColor = Color.Red,
                                IsClickable = true,
                                Tag = i
                            };
                            // Each stored line has exactly two points, its start and its end, read
                            // from lineLocs[i][0] and [1].
                            lines[i].Positions.Add(markerStorage.lineLocs[i][0]);
                            lines[i].Positions.Add(markerStorage.lineLocs[i][1]);
                            lines[i].IsClickable = true;
                            // This handler is the same one that unitSwitch attaches to rebuilt
                            // lines. A change to one must be copied to the other or the two lines
                            // will behave differently.
                            lines[i].Clicked += async (ls, le) => {

                                // When not linking, a tap offers delete or info. The title shows
                                // the index plus one, so index 0 appears as "Shot 1".
                                if (!shotLinking)
                                {
                                    //get the choice from the user
                                    var choice = await DisplayActionSheet("Shot " + (int.Parse(((Polyline)ls).Tag.ToString()) + 1).ToString(), "Close", "Delete Line", "Info");

                                    if (choice == "Delete Line")
                                    {
                                        // Deleting a shot removes its line, its end pin and all
                                        // its circles from the map and marks it inactive. The
                                        // array entries stay, so the slot is still saved, but it
                                        // is not drawn on the next load.
                                        map.Polylines.Remove(lines[int.Parse(((Polyline)ls).Tag.ToString())]);
                                        map.Pins.Remove(endPins[int.Parse(((Polyline)ls).Tag.ToString())]);
                                        foreach (Circle circle in circles[int.Parse(((Polyline)ls).Tag.ToString())])
                                            map.Circles.Remove(circle);
                                        active[int.Parse(((Polyline)ls).Tag.ToString())] = false;
                                        // Properties are stored before markers, and the markers
                                        // save also rewrites both log files.
                                        await storeProperties();
                                        await storeMarkers();
                                    }
                                    else if (choice == "Info")
                                    {
                                        await DisplayAlert("Shot " + (int.Parse(((Polyline)ls).Tag.ToString()) + 1).ToString(), lineMessages[int.Parse(((Polyline)ls).Tag.ToString())], "Close");
                                    }
                                }
                                else
                                {
                                    // In linking mode a tap only records which line was picked and
                                    // relabels the link button. Nothing is deleted or shown.
                                    linkedLineIndex = int.Parse(((Polyline)ls).Tag.ToString());
                                    btnLinkLine.Text = "Link line";
                                }
                            };
                        }

                        //restore all the values in the headings and lineMessages arrays
                        for (int i = 0; i < shotCount - 1; i++)
                        {
                            // Headings restore into the same index range as the lines; unitSwitch
                            // later reads headings[tag] to redraw a line.
                            headings[i] = markerStorage.headings[i];
                        }

                        for (int i = 0; i < shotCount - 1; i++)
                        {
                            lineMessages[i] = markerStorage.lineMessages[i];
                        }

                        //restore active array, and any line for that index
                        //also the pins
                        for (int i = 0; i < shotCount - 1; i++)
                        {
                            // active must be fully restored before the next loop, which reads it
                            // to decide what goes on the map.
                            active[i] = markerStorage.active[i];
                        }
                        for (int i = 0; i < shotCount - 1; i++)
                        {
                            // Inactive shots keep their Polyline and Pin objects in the arrays but
                            // are not shown.
                            if (active[i])
                            {
                                map.Polylines.Add(lines[i]);
                                // incrementDots runs once for each active line, after that line
                                // has been added to the map.
                                incrementDots(lines[i]);
                                // The "hide" tag lets a shot keep its line on the map while its
                                // end pin stays off. endPins[i].Tag must not be null here, or
                                // ToString throws and the restore stops.
                                if (endPins[i].Tag.ToString() != "hide")
                                {
                                    map.Pins.Add(endPins[i]);
                                }
                            }

                        }

                        //add the target pins
                        for (int i = 0; i < targetCount - 1; i++)
                        {
                            // Target pins tagged "hide" stay in the array and are saved again, but
                            // are never added to the map.
                            if (targetPins[i].Tag.ToString() != "hide")
                            {
                                map.Pins.Add(targetPins[i]);
                            }
                        }

                        //because this is a newish change, I added a little bit in case the data
                        //saved don't have a logID
                        for (int i = 0; i < shotCount - 1; i++)
                        {
                            // Three attempts are made for each shot: first with the stored logID,
                            // then with -1 in its place, then also with an empty location. An
                            // exception from the third attempt reaches the outer catch and stops
                            // the remaining restore.
                            try
                            {
                                shotInfos[i] = new BuckShot.Models.ShotInfo(
                                    markerStorage.shotInfos[i].lat,
                                    markerStorage.shotInfos[i].lon,
                                    markerStorage.shotInfos[i].bearing,
                                    markerStorage.shotInfos[i].shotDist,
                                    markerStorage.shotInfos[i].shotDate,
                                    markerStorage.shotInfos[i].animal,
                                    markerStorage.shotInfos[i].location,
                                    markerStorage.shotInfos[i].comment,
                                    markerStorage.shotInfos[i].logID
                                );
                            }
                            catch
                            {
                                try
                                {
                                    shotInfos[i] = new BuckShot.Models.ShotInfo(
                                        markerStorage.shotInfos[i].lat,
                                        markerStorage.shotInfos[i].lon,
                                        markerStorage.shotInfos[i].bearing,
                                        markerStorage.shotInfos[i].shotDist,
                                        markerStorage.shotInfos[i].shotDate,
                                        markerStorage.shotInfos[i].animal,
                                        markerStorage.shotInfos[i].location,
                                        markerStorage.shotInfos[i].comment,
                                        -1
                                   );
                                }
                                catch
                                {
                                    shotInfos[i] = new BuckShot.Models.ShotInfo(
                                    markerStorage.shotInfos[i].lat,
                                    markerStorage.shotInfos[i].lon,
                                    markerStorage.shotInfos[i].bearing,
                                    markerStorage.shotInfos[i].shotDist,
                                    markerStorage.shotInfos[i].shotDate,
                                    markerStorage.shotInfos[i].animal,
                                    "",
                                    markerStorage.shotInfos[i].comment,
                                    -1
                               );
                                }
                                
                            }
                            
                        }

                        // The target infos are rebuilt field by field from the stored copies, over
                        // indexes 0 to targetCount - 2.
                        for (int i = 0; i < targetCount - 1; i++)
                        {
                            targetInfos[i] = new BuckShot.Models.TargetInfo(
                                    markerStorage.targetInfos[i].shotID,
                                    markerStorage.targetInfos[i].lat,
                                    markerStorage.targetInfos[i].lon,
                                    markerStorage.targetInfos[i].target_type,
                                    markerStorage.targetInfos[i].targetDate,
                                    markerStorage.targetInfos[i].animal,
                                    markerStorage.targetInfos[i].comment
                                );
                        }

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("There was an issue loading stored locations.");
                        Console.WriteLine(e.Message);

                        Console.WriteLine(e.StackTrace);
                    }
                    // This runs after the try/catch, so it also runs after a partial restore, as
                    // long as the length check passed.
                    refreshIncrements();
                }
            }
            else
            {
                // With no markers file yet, the current in-memory state is written out. That
                // creates markers.txt and, through storeLogs, both log files.
                await storeMarkers();
            }

            //get the logs here too
            //this could be it's own thing too
            List<LoggingDisplay> restoredLogList = await getStoredLogs();
            if (restoredLogList != null)
                App.logList = restoredLogList;

            // Deleted logs are restored the same way into App.deleteLogList.
            List<LoggingDisplay> restoredDelLogList = await getStoredDelLogs();
            if (restoredDelLogList != null)
                App.deleteLogList = restoredDelLogList;
        }

        /// <summary>
        /// Saves the page's pin, line and shot state into markers.txt, then rewrites both log
        /// files. The loops below fill markers' arrays by index.
        /// </summary>
        public async Task storeMarkers()
        {
            //Create the folder we need
            IFolder buckshotFolder = await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);
            // ReplaceExisting means the previous markers.txt is replaced on every call, so each
            // save writes the full state.
            IFile markerFile = await buckshotFolder.CreateFileAsync("markers.txt", CreationCollisionOption.ReplaceExisting);

            markerStorage markers = new markerStorage();
            for (int i = 0; i < shotCount - 1; i++)
            {
                Console.WriteLine("endPin " + i);
                if (endPins[i] == null)
                {
                    Console.WriteLine("was null");
                }
                else
                {
                    Console.WriteLine("tag is " + endPins[i].Tag);
                }
                // A null pin is stored as null through convertToInfo. On load a null end pin
                // throws, while a null misc pin is skipped.
                markers.endPins[i] = convertToInfo(endPins[i]);
                markers.lineLocs[i] = new Position[2];
                // lines[i] must be non-null and hold at least two positions. Only the first two
                // are saved.
                markers.lineLocs[i][0] = lines[i].Positions[0];
                markers.lineLocs[i][1] = lines[i].Positions[1];

                // The ShotInfo object itself is assigned, not copied, so serialization reads its
                // current values.
                markers.shotInfos[i] = shotInfos[i];
            }

            for (int i = 0; i < targetCount - 1; i++)
            {
                Console.WriteLine("targetPins " + i);
                if (targetPins[i] == null)
                {
                    Console.WriteLine("was null");
                }
                else
                {
                    Console.WriteLine("tag is " + targetPins[i].Tag);
                }
                // Target pins are saved over indexes 0 to targetCount - 2, matching the range
                // getStoredMarkers reads back.
                markers.targetPins[i] = convertToInfo(targetPins[i]);
                markers.targetInfos[i] = targetInfos[i];
            }

            for (int i = 0; i < miscCount; i++)
            {
                Console.WriteLine("MiscPins " + i);
                if (miscPins[i] == null)
                {
                    Console.WriteLine("was null");
                }
                else
                {
                    Console.WriteLine("tag is " + miscPins[i].Tag);
                }
                // Misc pins are saved over all miscCount slots, including null ones, so the
                // indexes line up on load.
                markers.miscPins[i] = convertToInfo(miscPins[i]);
                markers.miscInfos[i] = miscInfos[i];
            }

            // These assignments share the page's arrays by reference. The JSON below reflects
            // their contents at the moment of serialization.
            markers.headings = headings;
            markers.lineMessages = lineMessages;
            markers.active = active;

            //Serialize the markerstuff
            String markerStorageJson = JsonConvert.SerializeObject(markers, new JsonSerializerSettings()
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            });

            //store the markers file
            await markerFile.WriteAllTextAsync(markerStorageJson);


            // Saving markers always saves the logs too, so callers of storeMarkers do not need a
            // separate log save.
            await storeLogs();
        }

        //PinInfo is a custom class with the same properties as a Pin, but is serializable
        //this function just copies a pin into PinInfo
        public PinInfo convertToInfo(Pin inPin)
        {
            // A null pin gives a null PinInfo, which lets storeMarkers save empty slots.
            if (inPin == null)
            {
                return null;
            }

            // The cast requires Tag to be a string or null. Any other tag type throws
            // InvalidCastException. Icon, pin type and draggability are not copied, and
            // getStoredMarkers sets them again.
            PinInfo outPin = new PinInfo
            {
                Tag = (String)inPin.Tag
            };
            Console.WriteLine("tag is " + inPin.Tag);

            outPin.Label = inPin.Label;
            Console.WriteLine("Label is " + inPin.Label);

            outPin.Address = inPin.Address;
            Console.WriteLine("Address is " + inPin.Address);

            // Only tag, label, address and position are kept, which is all that getStoredMarkers
            // reads back.
            outPin.Position = inPin.Position;
            Console.WriteLine("Position is " + inPin.Position);

            return outPin;
        }

        //return a position given a start, distance, and bearing.
        private Position calculatePosition(Position start, double dist, double bearing)
        {
            // dist must use the same unit as R, because d = dist / R is the angular distance in
            // radians.
            double R = 6372.7976;
            double brng;
            double d;
            double lat1;
            double lon1;
            double lat2;
            double lon2;

            // Uses the spherical destination-point formula. For example, from (0, 0) heading 90
            // with dist about 111.226 (R times pi/180), d is one degree in radians, lat2 stays 0
            // and lon2 comes out as 1 degree.
            d = dist / R;
            lat1 = start.Latitude * Math.PI / 180;
            lon1 = start.Longitude * Math.PI / 180;
            brng = bearing * Math.PI / 180;
            lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(brng));
            // The longitude is lon1 plus the atan2 offset and is returned without wrapping to a
            // fixed range.
            lon2 = lon1 + Math.Atan2(Math.Sin(brng) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            lat2 = lat2 * 180 / Math.PI;
            lon2 = lon2 * 180 / Math.PI;

            return new Position(lat2, lon2);
        }


        //I'm adding some functionality to the hardware back button
        //can't see how this will have any adverse effects.
        protected override bool OnBackButtonPressed()
        {
            // Returning true tells the platform the back press was handled, so the page stays
            // open.
            Console.WriteLine("Back pressed: " + backState);
            // Linking mode is checked before backState, so back first leaves linking mode. It
            // restores the standard buttons and shadows and re-enables syncing, whatever backState
            // is.
            if (shotLinking)
            {
                shotLinking = false;
                btnLinkLine.Text = "Don't Link";
                btnLinkLine.IsVisible = false;
                btnNavigationMode.IsVisible = true;
                btnShotMode.IsVisible = true;
                btnPlaceTarget.IsVisible = true;
                btnViewAll.IsVisible = true;
                btnLinkLineShadow.IsVisible = false;
                btnNavigationModeShadow.IsVisible = true;
                btnShotModeShadow.IsVisible = true;
                btnPlaceTargetShadow.IsVisible = true;
                btnViewAllShadow.IsVisible = true;
                btnMenu.IsVisible = true;
                canSync = true;
                return true;
            }
            // In the "basic" state, back closes the app's main window through the current process.
            if (backState == "basic")
            {
                System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                return true;
            }
            else if (backState == "shooting")
            {
                // In the "shooting" state, shotDist is set to -1 before addShot runs, and any
                // popups are closed. The pop call is started without being awaited because this
                // override is synchronous.
                shotDist = -1;

                Navigation.PopAllPopupAsync();
                addShot();
                return true;
            }
            else if (backState == "menu")
            {
                // In the "menu" state, back only closes the open popups.
                Navigation.PopAllPopupAsync();
                return true;
            }
            else
            {
                // Any other state falls back to the base handler but still returns false.
                base.OnBackButtonPressed();
                return false;
            }
        }

        //can't remember why I had individual functions here
        private void navMode(System.Object sender, EventArgs e)
        {
            // The guard makes this handler act only when the page is switching out of shot mode,
            // so pressing the already active mode does nothing.
            if (!navigationEnabled)
            {
                btnShotMode.BackgroundColor = Color.White;
                btnNavigationMode.BackgroundColor = Color.FromHex("84D4FC");
                toggleNavigation();
                // storeProperties returns a Task here and is not awaited.
                storeProperties();
            }

        }

        private void shotMode(System.Object sender, EventArgs e)
        {
            // This is the mirror of navMode: it acts only when navigation mode is on.
            if (navigationEnabled)
            {
                btnShotMode.BackgroundColor = Color.FromHex("84D4FC");
                btnNavigationMode.BackgroundColor = Color.White;
                toggleNavigation();
                storeProperties();
            }

        }

        //basically flip between navigation mode and shot mode
        public void toggleNavigation()
        {
            // Flipping navigationEnabled also swaps which placement buttons show. Shot mode shows
            // only the place-shot button and locks map scrolling.
            if (navigationEnabled)
            {
                navigationEnabled = false;

                btnPlaceShot.IsVisible = true;
                btnPlaceTarget.IsVisible = false;
                btnViewAll.IsVisible = false;

                btnPlaceShotShadow.IsVisible = true;
                btnPlaceTargetShadow.IsVisible = false;
                btnViewAllShadow.IsVisible = false;

                // Scrolling is turned off in shot mode so the map stays still while a shot is
                // aimed.
                map.UiSettings.ScrollGesturesEnabled = false;


                btnPinTypes.IsVisible = true;

                // Both branches close the pin-type selector so it never stays open across a mode
                // change.
                btnAnimalPin.IsVisible = false;
                btnCampPin.IsVisible = false;
                btnCarPin.IsVisible = false;
                btnKillPin.IsVisible = false;
                btnWaterPin.IsVisible = false;
                BoxPinSelector.IsVisible = false;

            }
            else
            {
                //the map could potentially move during regular navigation mode. Will see.
                //this keeps from weird behavior when button is pressed.
                navigationEnabled = true;
                btnPlaceShot.IsVisible = false;
                btnPlaceTarget.IsVisible = true;
                btnViewAll.IsVisible = true;

                btnPlaceShotShadow.IsVisible = false;
                btnPlaceTargetShadow.IsVisible = true;
                btnViewAllShadow.IsVisible = true;

                btnPinTypes.IsVisible = true;
                map.UiSettings.ScrollGesturesEnabled = true;

                btnAnimalPin.IsVisible = false;
                btnCampPin.IsVisible = false;
                btnCarPin.IsVisible = false;
                btnKillPin.IsVisible = false;
                btnWaterPin.IsVisible = false;
                BoxPinSelector.IsVisible = false;
                // Returning to navigation resets the chosen pin type to Kill and relabels the
                // target button to match.
                selectedPintype = "Kill";
                btnPlaceTarget.Text = "Drop Kill Pin";

            }

            //It might be a waste to store this every time.
            //we will have to see.
            storeProperties();
        }

        public async void unitSwitch()
        {


            // This seems to be one way to avoid the "Collection was modified" exception.
            // https://stackoverflow.com/questions/604831/collection-was-modified-enumeration-operation-may-not-execute
            Polyline[] mapLines = new Polyline[map.Polylines.Count];
            // The lines are copied into an array first, because the loop below removes and adds
            // lines in map.Polylines and enumerating that collection while changing it throws.
            map.Polylines.CopyTo(mapLines, 0);

            System.Console.WriteLine("Copied to lines array, count: " + map.Polylines.Count.ToString() + "(" + mapLines.Length.ToString() + ")");
            foreach (Polyline swapLine in mapLines)
            {

                Polyline newLine = new Polyline
                {
                    StrokeColor = Color.Red,
                    IsClickable = true,
                    Tag = swapLine.Tag
                };
                System.Console.WriteLine("Line created");
                newLine.Positions.Add(swapLine.Positions[0]);
                // Each line is redrawn from its start point along its stored heading, with length
                // 1.60934 when imperialEnabled is true and 1 otherwise, both in
                // calculatePosition's distance unit. The Tag must parse as an int index into
                // headings.
                Position tempPos = calculatePosition(swapLine.Positions[0], imperialEnabled ? 1.60934 : 1, headings[int.Parse(swapLine.Tag.ToString())]);

                newLine.Positions.Add(tempPos);
                System.Console.WriteLine("Positions added");
                newLine.IsClickable = true;
                // This is the same handler as in getStoredMarkers, attached to the replacement
                // line.
                newLine.Clicked += async (ls, le) => {

                    if (!shotLinking)
                    {
                        //get the choice from the user
                        var choice = await DisplayActionSheet("Shot " + (int.Parse(((Polyline)ls).Tag.ToString()) + 1).ToString(), "Close", "Delete Line", "Info");

                        if (choice == "Delete Line")
                        {
                            // Delete looks up lines[index], which is why the replacement line is
                            // written into lines at the end of each iteration.
                            map.Polylines.Remove(lines[int.Parse(((Polyline)ls).Tag.ToString())]);
                            map.Pins.Remove(endPins[int.Parse(((Polyline)ls).Tag.ToString())]);
                            foreach (Circle circle in circles[int.Parse(((Polyline)ls).Tag.ToString())])
                                map.Circles.Remove(circle);
                            active[int.Parse(((Polyline)ls).Tag.ToString())] = false;
                            await storeProperties();
                            await storeMarkers();
                        }
                        else if (choice == "Info")
                        {
                            await DisplayAlert("Shot " + (int.Parse(((Polyline)ls).Tag.ToString()) + 1).ToString(), lineMessages[int.Parse(((Polyline)ls).Tag.ToString())], "Close");
                        }
                    }
                    else
                    {
                        linkedLineIndex = int.Parse(((Polyline)ls).Tag.ToString());
                        btnLinkLine.Text = "Link line";
                    }
                };
                System.Console.WriteLine("Line clicked set up");

                // The old line is removed before the new one is added, so each shot has one line
                // on the map at a time.
                map.Polylines.Remove(swapLine);
                System.Console.WriteLine("Old line removed");
                map.Polylines.Add(newLine);
                System.Console.WriteLine("new line added");
                System.Console.WriteLine("Adding line to array at: " + int.Parse(swapLine.Tag.ToString()).ToString());


                // Only lines currently on the map are rebuilt. Entries in lines for inactive shots
                // keep their previous length.
                lines[int.Parse(swapLine.Tag.ToString())] = newLine;
            }
            System.Console.WriteLine("Done looping through lines");
            // refreshIncrements runs once after all lines have been replaced.
            refreshIncrements();
        }

        private void headingHistoryShift()
        {
            // Shifts every entry one slot toward the end and drops the last one. Slot 0 keeps its
            // old value for the caller to overwrite; for example, [a, b, c] becomes [a, a, b].
            for (int i = headingHistory.Length - 2; i >= 0; i--)
            {
                headingHistory[(i + 1)] = headingHistory[i];
            }
        }

        private double getArrayAverage(double[] input)
        {
            //the heading was wobbly, so I decided to average the last few readings.
            //I got this technique from Stackoverflow in some comments on an article about finding
            //the average of an azimuth angle.
            //https://stackoverflow.com/questions/1159220/finding-the-average-of-a-bunch-of-headings

            double sinPart = 0;
            // Headings are averaged as unit vectors so that values on either side of north do not
            // cancel. For example, 350 and 10 give a sine sum of 0 and a positive cosine sum, so
            // the result is 0, not 180.
            double cosPart = 0;
            int count = 0;
            foreach (double elem in input)
            {
                cosPart += Math.Cos(elem / 180 * Math.PI);
                sinPart += Math.Sin(elem / 180 * Math.PI);
                count++;
            }
            // Adding 720 before the modulo turns atan2's negative angles into the range 0 to 360.
            // An empty array gives count 0 and a NaN result.
            return (Math.Atan2(sinPart / count, cosPart / count) / Math.PI * 180 + 720) % 360;
        }

        /// <summary>
        /// Dispose stops further callbacks. initTimer must have run first so that timer is set.
        /// </summary>
        public void disposeTimer() { timer.Dispose(); }

        //similar, there are some periodic checks that take place here.
        public void initTimer()
        {
            // checkLocation first runs 500 ms after this call and then every 3000 ms on a
            // thread-pool thread. Calling this again replaces the timer field without disposing
            // the previous timer.
            timer = new Timer(checkLocation, null, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(3000));
        }

        public void unattachCompass()
        {
            // Removes one registration of the handler. Each attachCompass call needs its own
            // matching call here.
            Compass.ReadingChanged -= Compass_ReadingChanged;
        }

        public void attachCompass()
        {
            // Adding the same handler twice registers it twice, so each compass reading would be
            // handled twice.
            Compass.ReadingChanged += Compass_ReadingChanged;
        }


        //The actual hit testing accuracy of a google maps app at street level zoom is extremely low.
        //Because it's my app, I made some additional functionality to add or subtract the value of the compass
        //so that you can manually align buildings, and terrain features.
        public void fineCalibration()
        {
            // Calibration hides the mode and placement buttons with their shadows, shows only the
            // end, minus and plus controls, and disables the my-location button so the camera is
            // not moved during alignment.
            btnNavigationMode.IsVisible = false;
            btnShotMode.IsVisible = false;
            btnPlaceTarget.IsVisible = false;
            btnPlaceShot.IsVisible = false;
            btnViewAll.IsVisible = false;

            btnEndCalibration.IsVisible = true;
            btnMinus.IsVisible = true;
            btnPlus.IsVisible = true;

            btnNavigationModeShadow.IsVisible = false;
            btnShotModeShadow.IsVisible = false;
            btnPlaceTargetShadow.IsVisible = false;
            btnPlaceShotShadow.IsVisible = false;
            btnViewAllShadow.IsVisible = false;

            btnEndCalibrationShadow.IsVisible = true;
            btnMinusShadow.IsVisible = true;
            btnPlusShadow.IsVisible = true;

            btnPinTypes.IsVisible = false;
            map.UiSettings.MyLocationButtonEnabled = false;
        }


        //This returns from the additional calibration functionality.
        public void endFineCalibration(System.Object sender, EventArgs e)
        {
            // The placement buttons come back according to navigationEnabled, restoring the layout
            // that was active before fineCalibration.
            btnEndCalibration.IsVisible = false;
            btnMinus.IsVisible = false;
            btnPlus.IsVisible = false;
            btnNavigationMode.IsVisible = true;
            btnShotMode.IsVisible = true;

            btnEndCalibrationShadow.IsVisible = false;
            btnMinusShadow.IsVisible = false;
            btnPlusShadow.IsVisible = false;
            btnNavigationModeShadow.IsVisible = true;
            btnShotModeShadow.IsVisible = true;

            if (navigationEnabled)
            {
                btnPlaceTarget.IsVisible = true;
                btnViewAll.IsVisible = true;

                btnPlaceTargetShadow.IsVisible = true;
                btnViewAllShadow.IsVisible = true;
            }
            else
            {
                btnPlaceShot.IsVisible = true;

                btnPlaceShotShadow.IsVisible = true;
            }
            btnPinTypes.IsVisible = true;

            // The pin-type button and the my-location button are re-enabled in both modes.
            map.UiSettings.MyLocationButtonEnabled = true;
        }

        private async void increaseDeclination(System.Object sender, EventArgs e)
        {
            // Each press changes declination by exactly one degree, with no limit. The camera
            // bearing becomes heading plus declination; for example, heading 90 and declination 3
            // give a bearing of 93.
            declination += 1;
            CameraPosition position = new CameraPosition(
                map.CameraPosition.Target,
                map.CameraPosition.Zoom,
                heading + declination,
                map.CameraPosition.Tilt);
            // Target, zoom and tilt are copied from the current camera so that only the bearing
            // changes.
            await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(position));
        }

        private async void decreaseDeclination(System.Object sender, EventArgs e)
        {
            // Same as increaseDeclination, one degree the other way.
            declination -= 1;
            CameraPosition position = new CameraPosition(
                map.CameraPosition.Target,
                map.CameraPosition.Zoom,
                heading + declination,
                map.CameraPosition.Tilt);
            await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(position));
        }


        //I handled all of the storage stuff in one file in Logging.xaml.cs
        //Now it shares files in the same storage location, but calls different functions
        //to handle them here, to store and load logs on file, as well as saving map data as it's changed.
        private async Task storeLogs()
        {

            //Create the storage folder
            IFolder buckshotFolder = await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);

            //create the main log file, and serialize up the object
            IFile logFile = await buckshotFolder.CreateFileAsync("logs.txt", CreationCollisionOption.ReplaceExisting);
            // Both log files are replaced on every save. App.logList goes to logs.txt and
            // App.deleteLogList goes to delLogs.txt, each wrapped in a logStorage.
            String logStorageJson = JsonConvert.SerializeObject(new logStorage(App.logList), new JsonSerializerSettings()
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            });
            // The main log file is written before delLogs.txt is created.
            await logFile.WriteAllTextAsync(logStorageJson);

            //create the deleted logs file, and serialize up it's object
            IFile delLogFile = await buckshotFolder.CreateFileAsync("delLogs.txt", CreationCollisionOption.ReplaceExisting);
            String delLogStorageJson = JsonConvert.SerializeObject(new logStorage(App.deleteLogList), new JsonSerializerSettings()
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            });
            await delLogFile.WriteAllTextAsync(delLogStorageJson);
        }

        private static async Task<List<LoggingDisplay>> getStoredLogs()
        {
            //Create the folder we need
            IFolder buckshotFolder = await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);

            //this could also be less distinct
            String filename = "logs.txt";

            //Check that the file exists
            if (await buckshotFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
            {
                //Read the text from the file
                String logStorageJson = await PCLStorage.FileExtensions.ReadAllTextAsync(buckshotFolder.GetFileAsync(filename).Result);
                // GetFileAsync(...).Result waits synchronously for the file handle before the text
                // is read.
                System.Console.WriteLine("Read file info: " + logStorageJson);

                //Deserialize the object we stored, so that we can recreate the lists we were using
                logStorage logStorage = JsonConvert.DeserializeObject<BuckShot.Models.logStorage>(logStorageJson);
                // Returns the stored list, or null when logs.txt does not exist. getStoredMarkers
                // then keeps App.logList as it is.
                return logStorage.logs;
            }
            return null;
        }


        //Basically getStoredLogs, but it returns the deleted logs instead
        private static async Task<List<LoggingDisplay>> getStoredDelLogs()
        {
            //Create the folder we need
            IFolder buckshotFolder = await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);

            String filename = "delLogs.txt";

            //Check that the file exists
            if (await buckshotFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
            {
                //Read the text from the file
                String logStorageJson = await PCLStorage.FileExtensions.ReadAllTextAsync(buckshotFolder.GetFileAsync(filename).Result);
                // Same as getStoredLogs except for the file name, and the result goes to
                // App.deleteLogList.
                System.Console.WriteLine("Read file info: " + logStorageJson);

                //Deserialize the object we stored, so that we can recreate the lists we were using
                logStorage logStorage = JsonConvert.DeserializeObject<BuckShot.Models.logStorage>(logStorageJson);
                return logStorage.logs;
            }
            // Null here means delLogs.txt does not exist yet.
            return null;
        }

    }
}
