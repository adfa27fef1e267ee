/*
 * Builds the hunting map page: a terrain Google map kept centred on the device and, while
 * activeRotate is set, turned to the compass heading plus a declination offset. Compass readings,
 * camera-move events and a 3-second location timer all feed the same camera. mapMoving and
 * firstUpdate, shared between them, decide when the camera may be moved. Shot, target and misc
 * pins live in fixed 1000-slot arrays, and a second timer syncs logs and user data with the
 * server. The constructor sets the map options, starts the compass, loads stored settings and
 * markers through initialGets, then starts both timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BuckShot.Models;
using BuckShot.Services;
using BuckShot.PopUps;
using Newtonsoft.Json;
using PCLStorage;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace BuckShot
{
    public partial class BasicMapPage : ContentPage
    {
        /// <summary>
        /// Both popups are built once in the constructor and receive this page, so they can read
        /// and set its public properties.
        /// </summary>
        private SlideMenuPopup _slideMenuPopup;
        private ShotDistPopup _ShotDistPopup;

        /// <summary>
        /// Shot and target counters start at 1 and clearAll resets them to 1, while the misc
        /// counter starts at 0.
        /// </summary>
        private int shotCount;

        public double tarNumLat;
        public double tarNumLon;

        /// <summary>
        /// The constructor sets -1 here, before any line is linked.
        /// </summary>
        public int linkedLineIndex;

        public bool activeRotate { get; set; }
        public bool shotPinEnabled { get; set; }
        public bool imperialEnabled { get; set; }
        public bool navigationEnabled { get; set; }
        public bool shotLinking { get; set; }
        public int shotDist { get; set; }
        public string shotAnimal { get; set; }
        public string shotLocation { get; set; }
        public string shotComment { get; set; }
        public string targetAnimal { get; set; }
        public string targetComment { get; set; }

        public bool hintShown { get; set; }

        /// <summary>
        /// Ring buffer of the last 40 Android compass readings, written at headingIndex and
        /// wrapping around.
        /// </summary>
        private double[] headingHistory;
        private double heading;

        /// <summary>
        /// These arrays share one index space and have a fixed 1000 slots, so each counter that
        /// indexes them must stay below 1000.
        /// </summary>
        private Pin[] endPins = new Pin[1000];
        private Polyline[] lines = new Polyline[1000];
        private Pin[] targetPins = new Pin[1000];
        private double[] headings = new double[1000];
        private Circle[][] circles = new Circle[1000][];
        private string[] lineMessages = new string[1000];
        private Boolean[] active = new Boolean[1000];
        private ShotInfo[] shotInfos = new ShotInfo[1000];
        private TargetInfo[] targetInfos = new TargetInfo[1000];

        /// <summary>
        /// The location timer drives checkLocation; syncTimer drives syncLogs. Both run on
        /// thread-pool threads, not the UI thread.
        /// </summary>
        private System.Threading.Timer timer;
        private System.Threading.Timer syncTimer;

        /// <summary>
        /// True until the first updateMap pass. That pass forces zoom 15 and is allowed even in
        /// navigation mode.
        /// </summary>
        private Boolean firstUpdate;

        public string backState { get; set; }

        public int markerIncrement;

        private string selectedPintype;

        public bool canSync;
        /// <summary>
        /// Set for the whole of a syncLogs run, so a timer tick that arrives while a slow sync is
        /// still awaiting the server returns at once.
        /// </summary>
        private bool syncing;

        /// <summary>
        /// Added to the heading to get the camera bearing; for example, a heading of 100 with -19
        /// gives a bearing of 81.
        /// </summary>
        public double declination;

        public Pin[] miscPins = new Pin[1000];
        public string[] miscInfos = new string[1000];
        private int targetCount;

        private double headingHolder;
        /// <summary>
        /// Time of the last compass reading that moved the camera, used to limit camera updates to
        /// one per 0.1 s on iOS or 0.25 s otherwise.
        /// </summary>
        private DateTime timeControl;

        /// <summary>
        /// Set by CameraMoveStarted and cleared by CameraIdled. While it is true, compass-driven
        /// and timer-driven recentering are held back, so they do not fight a gesture.
        /// </summary>
        private bool mapMoving;
        /// <summary>
        /// Next slot to write in headingHistory.
        /// </summary>
        private int headingIndex;
        private int miscCount;
        /// <summary>
        /// Set by showTargetPinInfo and read by updateTarget, so the popup's edits go back to the
        /// target that opened it.
        /// </summary>
        private int updateTargetIndex;

        public BasicMapPage()
        {
            InitializeComponent();
            // On Android the two mode buttons stretch to fill their layout slot.
            if (Device.RuntimePlatform == "Android")
            {
                btnNavigationMode.HorizontalOptions = LayoutOptions.Fill;
                btnShotMode.HorizontalOptions = LayoutOptions.Fill;
            }

            canSync = true;

            headingHistory = new double[40];

            backState = "basic";
            markerIncrement = 100;
            timeControl = DateTime.Now;
            shotCount = 1;
            targetCount = 1;
            miscCount = 0;

            hintShown = false;

            linkedLineIndex = -1;

            mapMoving = false;
            shotLinking = false;
            
            map.MyLocationButtonClicked += Map_MyLocationButtonClicked;
            map.MapType = MapType.Terrain;

            //set general options for map
            map.MyLocationEnabled = true;
            map.UiSettings.CompassEnabled = true;
            map.UiSettings.RotateGesturesEnabled = true;
            map.UiSettings.MyLocationButtonEnabled = true;
            // Scrolling is off so the user cannot pan away from the position that the compass and
            // timer keep recentering on; zoom and rotate gestures stay on.
            map.UiSettings.ScrollGesturesEnabled = false;
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.ZoomGesturesEnabled = true;
            map.UiSettings.TiltGesturesEnabled = false;

            declination = -19;

            headingIndex = 0;

            firstUpdate = true;

            map.CameraMoveStarted += Map_CameraMoveStarted;
            map.CameraIdled += Map_CameraIdled;

            //start compass to check for changes to heading
            var speed = SensorSpeed.UI;

            // The handler is attached before Start, so the first readings after start are not
            // lost.
            Xamarin.Essentials.Compass.ReadingChanged += Compass_ReadingChanged;

            // The second argument of Compass.Start turns on the library's low-pass filter. If
            // start fails, the error is only logged and the page runs without compass rotation.
            try
            {
                Xamarin.Essentials.Compass.Start(speed, true);
                System.Console.WriteLine("Basic compass started");
            } catch (Exception e)
            {
                System.Console.WriteLine("compass start failed: " + e);
            }

            //listeners for pin selection, dragging and clicks
            map.SelectedPinChanged += Map_SelectedPinChanged;
            map.PinDragEnd += Map_PinDragEnd;
            map.PinClicked += Map_PinClicked;

            // Set button behavior and modes
            activeRotate = true;
            shotPinEnabled = true;
            navigationEnabled = false;
            imperialEnabled = false;
            shotDist = 100;

            btnPlaceShot.IsVisible = true;
            btnPlaceTarget.IsVisible = false;
            btnViewAll.IsVisible = false;
            btnDeletePin.IsVisible = false;
            
            btnPlaceShotShadow.IsVisible = true;
            btnPlaceTargetShadow.IsVisible = false;
            btnViewAllShadow.IsVisible = false;
            btnDeletePinShadow.IsVisible = false;

            btnAnimalPin.IsVisible = false;
            btnCampPin.IsVisible = false;
            btnCarPin.IsVisible = false;
            btnKillPin.IsVisible = false;
            btnWaterPin.IsVisible = false;
            BoxPinSelector.IsVisible = false;

            //Get stored values for markers and interface settings, draw map accordingly
            initialGets();

            //create popups
            _slideMenuPopup = new SlideMenuPopup(this);
            _ShotDistPopup = new ShotDistPopup(this);


            // Also async void: the first camera placement happens later, once a location fix
            // returns.
            setCurrentLocation();
            System.Console.WriteLine("Current zoom is " + map.CameraPosition.Zoom.ToString());

            // checkLocation first fires 3 s after construction and then every 3 s. syncLogs first
            // fires after 1 minute and then every 2 minutes.
            timer = new System.Threading.Timer(checkLocation, null, TimeSpan.FromMilliseconds(3000), TimeSpan.FromMilliseconds(3000));
            syncTimer = new System.Threading.Timer(syncLogs, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2));
            
        }

        /// <summary>
        /// Takes over taps on pins whose tag contains Water, Car, Camp, Animal or Target. It
        /// selects the pin itself and animates the camera to it; taps on other pins keep the map's
        /// default handling.
        /// </summary>
        private void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            if (e.Pin != null)
            {
                // Matching is by substring, so a tag such as "Target 3" counts as a target.
                if (e.Pin.Tag.ToString().Contains("Water") || e.Pin.Tag.ToString().Contains("Car") ||
                    e.Pin.Tag.ToString().Contains("Camp") || e.Pin.Tag.ToString().Contains("Animal") ||
                    e.Pin.Tag.ToString().Contains("Target")
                    )
                {
                    e.Handled = true;
                }
            }

            // Handled is only set by the check above, so this branch runs only for the listed pin
            // kinds.
            if (e.Handled)
            {
                map.SelectedPin = e.Pin;
                map.AnimateCamera(CameraUpdateFactory.NewPosition(e.Pin.Position));
            }
        }

        /// <summary>
        /// Timer callback that first sends queued deletions, then uploads logs not yet stored
        /// server side and downloads the full list. It then refreshes the user's subscription and
        /// finally links local shots to server log IDs. Any exception is logged and ends the run.
        /// </summary>
        private async void syncLogs(object stateInfo)
        {
            //a sync still waiting on the server is not run again alongside
            if (syncing)
                return;
            syncing = true;
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Sync is skipped for free-subscription users whose startDate is more than two
                    // days before today.
                    if (App.userInfo.featureSet == App.freeSub
                            && App.userInfo.startDate < DateTime.Today.AddDays(-2))
                    {
                        //no-op
                    }
                    else
                    {
                        if (canSync)
                        {

                            //delete any deletelogs
                            List<LoggingDisplay> tempDeleteList = new List<LoggingDisplay>(App.deleteLogList);
                            foreach (LoggingDisplay log in tempDeleteList)
                            {
                                int shotID = log.shotID;
                                int targetID = log.targetID;
                                string body = "{\"Token\": \"" + App.userInfo.Token +
                                    "\",\"shotID\":  \"" + shotID.ToString() +
                                    "\",\"targetID\":  \"" + targetID.ToString() + "\"}";

                                string response = await RestBase.restful("/deleteLog", null, null, body, true);
                                StatusResponse statusResponse = JsonConvert.DeserializeObject<StatusResponse>(response);

                                // Only a "done" status removes the entry; anything else leaves it
                                // queued for the next run.
                                if (statusResponse.Status == "done")
                                {
                                    //if success remove from list
                                    App.deleteLogList.Remove(log);
                                }
                            }

                            //collect logs that have no table ids yet
                            List<LoggingDisplay> tempLogList = new List<LoggingDisplay>();

                            foreach (LoggingDisplay log in App.logList)
                            {
                                // Only logs whose tableIDs flag is false are uploaded in this
                                // batch.
                                if (!log.tableIDs)
                                {
                                    tempLogList.Add(log);
                                }
                            }

                            // PreserveReferencesHandling.Objects makes Json.NET emit "$id"
                            // properties, which the next line renames to "id" in the request text.
                            string temp = JsonConvert.SerializeObject(tempLogList, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects });
                            temp = temp.Replace("$id", "id");
                            string finalBody = "{\"Token\": \"" + App.userInfo.Token +
                                "\",\"logs\": " + temp +
                                ",\"version\": 2}";
                            string serviceResponse = await RestBase.restful("/updateLogs", null, null, finalBody, true);
                            // Any non-empty reply to the upload triggers a full download, and the
                            // local list is then replaced by the server's list.
                            if (serviceResponse != "")
                            {
                                finalBody = "{\"Token\": \"" + App.userInfo.Token + "\",\"version\": 2}";
                                serviceResponse = await RestBase.restful("/getLogs", null, null, finalBody, true);
                                System.Console.WriteLine("Got loglist Res = " + serviceResponse);

                                GetLogsModel tempLogs = JsonConvert.DeserializeObject<GetLogsModel>(serviceResponse);

                                //clear logs if new logs are received
                                System.Console.WriteLine("Set Temp logList");
                                // The downloaded list replaces App.logList outright, so local
                                // entries the server did not return are dropped here.
                                App.logList = new List<LoggingDisplay>(tempLogs.logs);
                                System.Console.WriteLine("Set App.logList");
                                //store logs locally
                                await storeLogs();
                            }

                            //check user for any changes
                            string userBody = "{\"User_ID\": " + App.userInfo.User_ID.ToString() + ",\"Token\": \"" + App.userInfo.Token + "\",\"version\": 3}";
                            string userResponse = await RestBase.restful("/getUser", null, null, userBody, true);
                            LoginResult loginResult = JsonConvert.DeserializeObject<LoginResult>(userResponse);

                            if (loginResult.Status == "passed")
                            {
                                // The subscription counts as current while startDate plus
                                // Renew_period months is after now. For example, a start 6 months
                                // ago with a period of 12 is current, and with a period of 3 it is
                                // stored as Free with subscription 1 and feature set 0.
                                if (loginResult.startDate.AddMonths(loginResult.Renew_period) > DateTime.Now)
                                {
                                    await storeUsers(loginResult.Username, loginResult.Email, loginResult.Subscription,
                                                        loginResult.Subscription_name, loginResult.featureSet_ID,
                                                        loginResult.startDate, loginResult.User_ID, loginResult.Token);
                                }
                                else
                                {
                                    await storeUsers(loginResult.Username, loginResult.Email, 1,
                                                        "Free", 0, loginResult.startDate,
                                                        loginResult.User_ID, loginResult.Token);
                                }
                            }

                            //update shotInfo array for current shotIDs
                            foreach (ShotInfo shotInfo in shotInfos)
                            {
                                if (shotInfo != null)
                                {
                                    foreach (LoggingDisplay log in App.logList)
                                    {
                                        if (shotInfo.animal == log.shotAnimal &&
                                            Math.Round(shotInfo.bearing) == Math.Round(log.shotBearing))
                                        {
                                            if (shotInfo.shotDate.Date == log.shotDate.Date)
                                            {
                                                shotInfo.logID = log.shotID;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Caught exception in syncLogs. Error: " + e);
            }
            // Cleared after the try/catch, so a failed run does not block later runs.
            syncing = false;
        }

        /// <summary>
        /// Turns compass readings into camera bearing. Readings are throttled by time, and outside
        /// iOS also by map motion and a change of more than 0.2 degrees. Android smooths the
        /// heading by averaging the 40-reading history; iOS uses the raw reading.
        /// </summary>
        private async void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {

            // iOS passes on time alone, at most every 0.1 s. Any platform also passes when the map
            // is still, the reading differs from the current heading by more than 0.2 degrees, and
            // 0.25 s have passed.
            if ((Device.RuntimePlatform == "iOS" && DateTime.Now > timeControl.AddSeconds(.1)) ||
                (!mapMoving && Math.Abs(heading - e.Reading.HeadingMagneticNorth) > .2 && DateTime.Now > timeControl.AddSeconds(.25)))
            {
                timeControl = DateTime.Now;
            }
            else
            {
                // Rejected Android readings are still written into the history, so the average
                // keeps following the sensor between camera updates.
                if (Device.RuntimePlatform == "Android")
                {
                    //add new value to heading array
                    headingHistory[headingIndex] = e.Reading.HeadingMagneticNorth;
                    // Wraps the write slot; after slot 39 the next write goes to slot 0.
                    headingIndex = (headingIndex + 1) % headingHistory.Length;
                }
                return;
            }


            if (Device.RuntimePlatform == "iOS")
            {
                heading = e.Reading.HeadingMagneticNorth;
            }
            else
            {
                //add new value to heading array
                headingHistory[headingIndex] = e.Reading.HeadingMagneticNorth;
                headingIndex = (headingIndex + 1) % headingHistory.Length;

                heading = getArrayAverage(headingHistory);
            }
                

            System.Console.WriteLine("Basic reading changed to: " + heading.ToString());

            // Stays null if the lookup throws, which sends the code to the branches that keep the
            // current camera target.
            Location currentLocation = null;

            try
            {
                currentLocation = await Geolocation.GetLastKnownLocationAsync();

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());

            }
            //call to change rotation of map



            CameraPosition normalCameraPosition;

            // While rotating, the bearing is heading plus declination. Shot mode also recentres on
            // the device when a location is known; navigation mode keeps the current target.
            if (activeRotate)
            {
                if (!navigationEnabled)
                {
                    if (currentLocation != null)
                    {
                        normalCameraPosition = new CameraPosition(new Position(currentLocation.Latitude, currentLocation.Longitude),
                                                                            map.CameraPosition.Zoom, heading + declination,
                                                                            map.CameraPosition.Tilt);
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(normalCameraPosition));
                    }
                    else
                    {
                        normalCameraPosition = new CameraPosition(map.CameraPosition.Target,
                                                                            map.CameraPosition.Zoom, heading + declination,
                                                                            map.CameraPosition.Tilt);
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(normalCameraPosition));
                    } 
                }
                else
                {
                    normalCameraPosition = new CameraPosition(map.CameraPosition.Target,
                                                                        map.CameraPosition.Zoom, heading + declination,
                                                                        map.CameraPosition.Tilt);
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(normalCameraPosition));
                }
            }
            else if (!navigationEnabled && currentLocation != null)
            {
                normalCameraPosition = new CameraPosition(new Position(currentLocation.Latitude, currentLocation.Longitude),
                                                                    map.CameraPosition.Zoom, map.CameraPosition.Bearing,
                                                                    map.CameraPosition.Tilt);
                await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(normalCameraPosition));
            }


        }

        /// <summary>
        /// Recentres on the last known location and keeps the current zoom, bearing and tilt; a
        /// missing location does nothing and errors are only logged.
        /// </summary>
        private async void Map_MyLocationButtonClicked(object sender, MyLocationButtonClickedEventArgs e)
        {
            try
            {
                Location currentLocation = await Geolocation.GetLastKnownLocationAsync();

                if (currentLocation != null)
                {
                    CameraPosition normalCameraPosition = new CameraPosition(new Position(currentLocation.Latitude, currentLocation.Longitude),
                                                                        map.CameraPosition.Zoom, map.CameraPosition.Bearing, map.CameraPosition.Tilt);
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(normalCameraPosition));
                }
            } catch (Exception exception)
            {
                System.Console.WriteLine("unable to get location");
                System.Console.WriteLine(exception.ToString());
            }
        }

        private void Map_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            mapMoving = false;
        }

        private void Map_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            mapMoving = true;
        }

        /// <summary>
        /// Asks for a fresh fix rather than the cached one, then frames a 1000 m radius around it.
        /// With no fix, or on error, it frames 1000 m around the current camera target, then calls
        /// setBearingToHeading in every case.
        /// </summary>
        private async void setCurrentLocation()
        {
            try
            {
                Xamarin.Essentials.Location currentLocation = await Geolocation.GetLocationAsync();

                if (currentLocation != null)
                {
                    Position currentPosition = new Position(currentLocation.Latitude, currentLocation.Longitude);

                    map.MoveToRegion(MapSpan.FromCenterAndRadius(currentPosition,
                                                                 Distance.FromMeters(1000)),
                                                                 true);
                }
                else
                {
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(map.CameraPosition.Target,
                                                                 Distance.FromMeters(1000)),
                                                                 true);
                }
            }
            catch (Exception e)
            {
                map.MoveToRegion(MapSpan.FromCenterAndRadius(map.CameraPosition.Target,
                                                                 Distance.FromMeters(1000)),
                                                                 true);

                System.Console.WriteLine("unable to get location");
                System.Console.WriteLine(e.ToString());
            }

            System.Console.WriteLine("New zoom is " + map.CameraPosition.Zoom.ToString());
            setBearingToHeading();
        }

        /// <summary>
        /// Only calls updateMap when a last known location exists and the page is in shot mode, or
        /// when the first update is still pending.
        /// </summary>
        private async void checkLocation(object stateInfo)
        {
            System.Console.WriteLine("Checking location");
            try
            {
                Location currentLocation = await Geolocation.GetLastKnownLocationAsync();

                if (currentLocation != null)
                {
                    if (!navigationEnabled || firstUpdate)
                        updateMap();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("unable to get location");
                System.Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Work is moved to the main thread because this is reached from a timer thread and the map
        /// must be changed on the UI thread.
        /// </summary>
        private async void updateMap()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                //move map according to recent location change
                if (!mapMoving)
                {
                    try
                    {
                        // The location is fetched again here; if it is null, reading Latitude
                        // throws, and the catch below only logs it.
                        Location currentLocation = await Geolocation.GetLastKnownLocationAsync();

                        double zoom = map.CameraPosition.Zoom;

                        // The first successful pass sets zoom 15 and clears firstUpdate, so later
                        // passes keep the user's zoom and navigation mode stops the timer-driven
                        // recentering.
                        if (firstUpdate)
                        {
                            firstUpdate = false;
                            zoom = 15;
                        }

                        CameraPosition normalCameraPosition = new CameraPosition(new Position(currentLocation.Latitude, currentLocation.Longitude),
                                                                                zoom, heading + declination, map.CameraPosition.Tilt);
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(normalCameraPosition));
                    }
                    catch
                    {
                        System.Console.WriteLine("Couldn't update map.");
                    }

                }
            });
        }

        /// <summary>
        /// Routes a new selection to the matching info popup and swaps the action buttons. The
        /// "location" pin is never left selected.
        /// </summary>
        private void Map_SelectedPinChanged(object sender, SelectedPinChangedEventArgs e)
        {
            if (map.SelectedPin != null && map.SelectedPin.Tag.ToString() == "location")
            {
                map.SelectedPin = null;
            }

            if (map.SelectedPin != null)
            {
                // The same tag substrings as Map_PinClicked, minus Target, which has its own popup
                // below.
                if (map.SelectedPin.Tag.ToString().Contains("Water") || map.SelectedPin.Tag.ToString().Contains("Car") ||
                    map.SelectedPin.Tag.ToString().Contains("Camp") || map.SelectedPin.Tag.ToString().Contains("Animal")
                    )
                {
                    showMiscPinInfo();
                }
            }

            if (map.SelectedPin != null && map.SelectedPin.Tag.ToString().Contains("Target"))
            {
                showTargetPinInfo();
            }

            // With a selection, Delete is shown and the mode's main button (View All in
            // navigation, Place Shot otherwise) is hidden; clearing the selection reverses this.
            if (map.SelectedPin != null)
            {

                btnDeletePin.IsVisible = true;
                btnDeletePinShadow.IsVisible = true;
                if (navigationEnabled)
                {
                    btnViewAll.IsVisible = false;
                    btnViewAllShadow.IsVisible = false;
                }
                else
                {
                    btnPlaceShot.IsVisible = false;
                    btnPlaceShotShadow.IsVisible = false;
                }
            }
            else
            {
                btnDeletePin.IsVisible = false;
                btnDeletePinShadow.IsVisible = false;
                if (navigationEnabled)
                {
                    btnViewAll.IsVisible = true;
                    btnViewAllShadow.IsVisible = true;
                }
                else
                {
                    btnPlaceShot.IsVisible = true;
                    btnPlaceShotShadow.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Finds the target record from the number after the first space in the pin tag. For
        /// example, "Target 3" gives the substring "3", so the index is 2.
        /// </summary>
        public async void showTargetPinInfo()
        {
            string queryTag = map.SelectedPin.Tag.ToString();
            int index = Int32.Parse(queryTag.Substring(queryTag.IndexOf(" ") + 1)) - 1;
            // Saved so that updateTarget, called later from the popup, writes back to the same
            // slot.
            updateTargetIndex = index;
            TargetInfo info = targetInfos[index];

            await Navigation.PushPopupAsync(new TargetInfoPopup(this, info.animal, info.comment), true);
        }

        /// <summary>
        /// Copies targetAnimal and targetComment, which the popup sets on this page, into the
        /// target chosen by the last showTargetPinInfo call.
        /// </summary>
        public async void updateTarget()
        {
            targetInfos[updateTargetIndex].animal = targetAnimal;
            targetInfos[updateTargetIndex].comment = targetComment;
        }

        public async void showMiscPinInfo()
        {
            // The popup gets the selected pin itself rather than an index.
            await Navigation.PushPopupAsync(new MiscInfoPopup(this, map.SelectedPin), true);
        }

        public async void unselectPin()
        {
            map.SelectedPin = null;
        }

        /// <summary>
        /// Any pin drag persists all markers through storeMarkers.
        /// </summary>
        private void Map_PinDragEnd(object sender, PinDragEventArgs e)
        {
            System.Console.WriteLine("Start Map_PinDragEnd");
            storeMarkers();
        }

        /// <summary>
        /// Resets the pin, line, circle and heading arrays and the counters, removes every
        /// polyline, pin and circle from the map, then saves the empty state through storeMarkers
        /// and storeProperties.
        /// </summary>
        internal async Task clearAll()
        {
            shotCount = 1;
            endPins = new Pin[1000];
            targetPins = new Pin[1000];
            lines = new Polyline[1000];
            headings = new double[1000];
            circles = new Circle[1000][];
            lineMessages = new string[1000];
            active = new Boolean[1000];

            targetCount = 1;
            
            miscCount = 0;
            miscPins = new Pin[1000];

            // Each map collection is copied to a list before removal, because removing items while
            // enumerating the live collection would throw.
            var polylines = map.Polylines.ToList<Polyline>();
            foreach (Polyline poly in polylines)
            {
                map.Polylines.Remove(poly);
            }

            var pins = map.Pins.ToList<Pin>();
            foreach (Pin p in pins)
            {
                map.Pins.Remove(p);
            }

            var mapCircles = map.Circles.ToList<Circle>();
            foreach (Circle circle in mapCircles)
            {
                map.Circles.Remove(circle);
            }

            storeMarkers();

            storeProperties();
        }

        /// <summary>
        /// Stored values must load before markers, and the mode buttons are coloured only after
        /// both steps, because navigationEnabled comes from the stored values.
        /// </summary>
        private async void initialGets()
        {
            await getStoredValues();

            await getStoredMarkers();

            if (navigationEnabled)
            {
                // The light blue marks the active mode and white the inactive one.
                btnNavigationMode.BackgroundColor = Color.FromHex("84D4FC");
                btnShotMode.BackgroundColor = Color.White;
            }
            else
            {
                btnShotMode.BackgroundColor = Color.FromHex("84D4FC");
                btnNavigationMode.BackgroundColor = Color.White;
            }
        }
    }
}
