/*
 * Runs a three-step compass declination calibration on a map. At "Start Calibration" the page
 * records a start location. At "Calibrate Device" it takes the great-circle bearing from the
 * current location back to that start, and stores the difference from the smoothed compass heading
 * as the declination. The user then nudges the result one degree at a time, and "Complete" wraps
 * declination plus manual correction into the -180 to 180 range and writes it to the parent page.
 * Meanwhile, compass readings and a two-second timer keep the camera centred on the device. The
 * `stage` field decides whether the map stays north-up or rotates by heading, declination and
 * manual correction.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace BuckShot
{
    public partial class CalibrateMapPage : ContentPage
    {
        /// <summary>
        /// Forty raw magnetic headings that are averaged into `heading` on Android; on iOS it is
        /// filled but never read.
        /// </summary>
        double[] headingHistory;
        /// <summary>
        /// Write slot for Android readings that the throttle in Compass_ReadingChanged skips; it
        /// wraps modulo the array length, so after slot 39 the next write goes to slot 0.
        /// </summary>
        int headingIndex;
        /// <summary>
        /// Latest heading used for both camera rotation and the calibration difference: the raw
        /// reading on iOS, the history average on Android.
        /// </summary>
        double heading;
        /// <summary>
        /// Offset computed at "Calibrate Device" as lineBearing minus heading; it is also added to
        /// the average in getArrayAverage's north wraparound test.
        /// </summary>
        double declination;
        /// <summary>
        /// User correction in whole degrees from the plus and minus buttons; resetLine sets it back
        /// to zero.
        /// </summary>
        double manualDeclination;
        Location startLoc;
        Location currentLoc;
        /// <summary>
        /// Only written by placeLine, together with lineBearing.
        /// </summary>
        double initialLineBearing;
        double lineBearing;
        /// <summary>
        /// Parent page that receives the finished declination and gets its own timer and compass
        /// back when this page closes.
        /// </summary>
        BasicMapPage ppage;
        Polyline dirLine;
        Pin dirPin;
        /// <summary>
        /// Time of the last accepted compass reading, used to throttle camera updates to at most
        /// one every 0.25 seconds on Android.
        /// </summary>
        DateTime timeControl;
        /// <summary>
        /// True between CameraMoveStarted and CameraIdled; while set, Android compass readings do
        /// not move the camera.
        /// </summary>
        Boolean mapMoving;
        Location lastLoc;
        System.Threading.Timer timer;
        /// <summary>
        /// 0 before a start location exists, 1 once it is recorded, 2 once declination is computed;
        /// only stage 2 rotates the camera by heading.
        /// </summary>
        int stage;

        public CalibrateMapPage(BasicMapPage parentpage)
        {
            InitializeComponent();
            // Clears any popups still shown, because this page opens with plain navigation rather
            // than as a popup.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();

            // BEGIN - Compass & Heading 
            headingHistory = new double[40];
            headingIndex = 0;
            // END - Compass & Heading 

            stage = 0;

            // Set some map settings
            map.MapType = MapType.None;
            // Scrolling and rotation gestures are off because the code itself recentres and
            // rotates the camera; only zoom is left to the user.
            map.MyLocationEnabled = true;
            map.UiSettings.CompassEnabled = true;
            map.UiSettings.RotateGesturesEnabled = false;
            map.UiSettings.MyLocationButtonEnabled = false;

            map.UiSettings.ScrollGesturesEnabled = false;
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.ZoomGesturesEnabled = true;
            map.UiSettings.TiltGesturesEnabled = false;

            // Starts from zero instead of the parent's value, so the stage 2 rotation uses only
            // the freshly measured offset.
            declination = 0;

            ppage = parentpage;

            // Move the map around with touch events
            mapMoving = false;
            // The camera move events feed mapMoving, which the compass throttle checks.
            map.MyLocationButtonClicked += Map_MyLocationButtonClicked;
            map.CameraMoveStarted += Map_CameraMoveStarted;
            map.CameraIdled += Map_CameraIdled;

            SensorSpeed speed = SensorSpeed.UI;

            timeControl = DateTime.Now;

            // Attach compass event
            Compass.ReadingChanged += Compass_ReadingChanged;

            // Activate compass
            try
            {
                // Starts the compass only if something else has not already started it; the second
                // argument turns on the library's low-pass filter.
                if (!Compass.IsMonitoring)
                {
                    Compass.Start(speed, true);
                    System.Console.WriteLine("Calibrate compass started");
                }
            }
            catch (Exception ex)
            {
                // Couldn't start compass
                System.Console.WriteLine("compass start failed: " + ex);
            }

            // Temporary code to get permission to use location when first installed
            try {
                // Places the first camera at zoom 19 on the last known location; any failure is
                // only logged, leaving the default camera.
                Task<Location> loc0 = Geolocation.GetLastKnownLocationAsync();
                if (loc0 != null)
                {
                    CameraPosition cp = new CameraPosition(new Position(loc0.Result.Latitude, loc0.Result.Longitude), 19); // 12 is closer, 8 is further away
                    map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(cp);
                }            
            }
            catch(Exception e){
                System.Console.WriteLine(e.ToString());
            }

            lastLoc = null;
            // The first check runs after 500 ms and then every 2000 ms; the callback runs off the
            // UI thread, so it goes through updateMap.
            timer = new System.Threading.Timer(checkLocation, null, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(2000));

        }

        /// <summary>
        /// Recentres on the device while keeping the current zoom, bearing and tilt.
        /// </summary>
        async void Map_MyLocationButtonClicked(object sender, MyLocationButtonClickedEventArgs e)
        {
            try
            {
                Location l = await Geolocation.GetLastKnownLocationAsync();
                if (l != null)
                {
                    CameraPosition cp = new CameraPosition(new Position(l.Latitude, l.Longitude), map.CameraPosition.Zoom, map.CameraPosition.Bearing, map.CameraPosition.Tilt); // 12 is closer, 8 is further away
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(cp));
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("unable to get location");
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Filters compass readings, updates `heading`, then moves the camera to the device with
        /// either north-up or the calibrated bearing.
        /// </summary>
        async void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {

            System.Console.WriteLine("Cali reading changed");

            // iOS always passes. Otherwise a reading passes only if the map is not moving, it
            // differs from `heading` by more than 0.2 degrees, and 0.25 s have passed. For
            // example, 10.1 against a heading of 10.0 differs by 0.1 and is skipped.
            if (Device.RuntimePlatform == "iOS" || (!mapMoving  &&  Math.Abs(heading - e.Reading.HeadingMagneticNorth) > 0.2  && DateTime.Now > timeControl.AddSeconds(0.25)))
            {
                timeControl = DateTime.Now;
            }
            else
            {
                // Skipped Android readings are still stored at headingIndex, so they count toward
                // the next average even though they do not move the camera.
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
                    // Adding the last reading into the history array
                    headingHistory[headingIndex] = e.Reading.HeadingMagneticNorth;
                    headingIndex = (headingIndex + 1) % headingHistory.Length;
                }
                return;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                heading = e.Reading.HeadingMagneticNorth;
            }
            else // For android devices average the readings
            {
                // Shift array
                headingHistoryShift();

                // replace first number in history array with most recent number
                headingHistory[0] = e.Reading.HeadingMagneticNorth;

                // The accepted reading has just been shifted in at slot 0, so the slot-0 path and
                // the headingIndex path both feed the same forty values; the average may refill
                // the whole array.
                heading = getArrayAverage(headingHistory, e.Reading.HeadingMagneticNorth);
            }

            try
            {
                // If location lookup throws, the catch below still applies the rotation around the
                // current camera target.
                Task<Location> locationTask = Geolocation.GetLastKnownLocationAsync();
                if (locationTask != null)
                {
                    // Before stage 2 the bearing is forced to 0, so the map stays north-up while
                    // the start point is chosen and the walk is made.
                    if (stage == 2)
                    {
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(locationTask.Result.Latitude, locationTask.Result.Longitude), map.CameraPosition.Zoom, heading + declination + manualDeclination, map.CameraPosition.Tilt)));
                    }
                    else
                    {
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(locationTask.Result.Latitude, locationTask.Result.Longitude), map.CameraPosition.Zoom, 0, map.CameraPosition.Tilt)));
                    }
                }
                else
                {

                    if (stage == 2)
                    {
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(map.CameraPosition.Target, map.CameraPosition.Zoom, heading + declination + manualDeclination, map.CameraPosition.Tilt)));
                    }
                    else
                    {
                        await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(map.CameraPosition.Target, map.CameraPosition.Zoom, 0, map.CameraPosition.Tilt)));
                    }
                }

            }
            catch (Exception ex)
            {
                // No location permissions
                if (stage == 2)
                {
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(map.CameraPosition.Target, map.CameraPosition.Zoom, heading + declination + manualDeclination, map.CameraPosition.Tilt)));
                }
                else
                {
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(map.CameraPosition.Target, map.CameraPosition.Zoom, 0, map.CameraPosition.Tilt)));
                }
            }
        }

        /// <summary>
        /// Recentres only when the device is more than 0.0002 degrees from the camera target in
        /// latitude or longitude (about 22 m of latitude), which avoids redrawing for small GPS
        /// jitter.
        /// </summary>
        async void checkLocation(object stateInfo)
        {
            System.Console.WriteLine("Cali - Checking location");
            Location l = null;
            try
            {
                l = await Geolocation.GetLastKnownLocationAsync();
                if (l != null)
                {
                    if (Math.Abs(map.CameraPosition.Target.Latitude - l.Latitude) > 0.0002 || Math.Abs(map.CameraPosition.Target.Longitude - l.Longitude) > 0.0002)
                    {
                        updateMap();

                    }
                }
            }
            catch
            {
                System.Console.WriteLine("Cali - Couldn't get location");
            }



        }

        async void updateMap()
        {
            // The map is touched only on the main thread, because this is called both from the
            // timer's worker thread and from calibrate.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Console.WriteLine("Calli - Updating map");
                try {
                    Location ls = await Geolocation.GetLastKnownLocationAsync();
                    // Uses the same stage rule as the compass handler: the calibrated bearing in
                    // stage 2, otherwise 0.
                    CameraPosition cp = new CameraPosition(new Position(ls.Latitude, ls.Longitude), map.CameraPosition.Zoom, stage == 2 ? (heading + declination + manualDeclination) : 0, map.CameraPosition.Tilt);
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(cp));                
                }
                catch{
                    System.Console.WriteLine("Calli - Couldn't update map.");
                }
            });
        }

        async void increaseDeclination(object sender, EventArgs e)
        {
            // Applies the one-degree change to the camera at once, so the user sees the effect
            // before pressing Complete.
            manualDeclination += 1;
            await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(map.CameraPosition.Target, map.CameraPosition.Zoom, heading + declination + manualDeclination, map.CameraPosition.Tilt)));
        }

        async void decreaseDeclination(object sender, EventArgs e)
        {
            manualDeclination -= 1;
            await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(map.CameraPosition.Target, map.CameraPosition.Zoom, heading + declination + manualDeclination, map.CameraPosition.Tilt)));
        }

        /// <summary>
        /// Clears the flag that suppresses compass-driven camera moves on Android.
        /// </summary>
        void Map_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            mapMoving = false;
        }

        void Map_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            mapMoving = true;
        }

        async void initialMessage()
        {
            await DisplayAlert("Declination Calibration", "To calibrate your device stand at a recognisable landmark and click Start Calibration. Then travel away from the location, point the device back towards your starting location, and click Calibrate Device. Then use the plus and minus buttons to apply any desired manual corrections before clicking Complete to save the new calibration.", "Continue");
        }

        /// <summary>
        /// Moves through the three steps by the button text, not by stage; a step that fails shows
        /// an alert and leaves the text unchanged, so the user can press again and retry the same
        /// step.
        /// </summary>
        async void calibrate(System.Object sender, EventArgs e)
        {
            if (btnCalibrate.Text == "Start Calibration")
            {
                try { 
                    System.Console.WriteLine("1 - About to get location");
                    // A null location throws at the Latitude read below, which falls into the
                    // catch and alert.
                    startLoc = await Geolocation.GetLastKnownLocationAsync();
                    System.Console.WriteLine("1 - Got location");
                    Pin startPin = new Pin { Position = new Position(startLoc.Latitude, startLoc.Longitude), IsDraggable = false, Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red), Type = PinType.Generic, Label = "Start Location" };
                    System.Console.WriteLine("1 - Pin created");
                    map.Pins.Add(startPin);
                    System.Console.WriteLine("1 - Pin added to map");
                    btnCalibrate.Text = "Calibrate Device";
                    System.Console.WriteLine("1 - Button text updated");
                    lblInstruction.Text = "Travel away from the start location, point the device back to the start location and click Calibrate Device";
                    System.Console.WriteLine("1 - label text updated");
                    stage = 1;
                }
                catch(Exception ex){
                    System.Console.WriteLine("Cali stage one catch");
                    System.Console.WriteLine(ex.ToString());
                    await DisplayAlert("Location Error", "Your location could not be found. Please ensure location is enabled and try again.", "Ok");
                }
            }
            else if (btnCalibrate.Text == "Calibrate Device")
            {
                try { 
                    // The user is meant to be pointing the device back at the start, so the
                    // bearing is computed from current to start.
                    currentLoc = await Geolocation.GetLastKnownLocationAsync();

                    Polyline line = new Polyline
                    {
                        StrokeColor = Color.Red,
                        IsClickable = false
                    };
                    line.Positions.Add(new Position(startLoc.Latitude, startLoc.Longitude));
                    line.Positions.Add(new Position(currentLoc.Latitude, currentLoc.Longitude));
                    map.Polylines.Add(line);

                    lineBearing = await calculateBearing(currentLoc, startLoc);
                    System.Console.WriteLine("Current heading: " + heading);
                    System.Console.WriteLine("New lineBearing: " + lineBearing.ToString());
                    System.Console.WriteLine("Declination was: " + declination);

                    // For example, lineBearing 350 and heading 5 give 345, which Complete later
                    // wraps to -15.
                    declination = lineBearing - heading;

                    System.Console.WriteLine("Declination is now: " + declination);

                    // updateMap must run after stage becomes 2 so that the camera picks up the new
                    // rotation.
                    stage = 2;
                    updateMap();
                    btnCalibrate.Text = "Complete";
                    lblInstruction.Text = "Fine tune the calibration and click Complete to save the calibration";
                    btnPlus.IsVisible = true;
                    btnMinus.IsVisible = true;
                    btnPlusShadow.IsVisible = true;
                    btnMinusShadow.IsVisible = true;
                }
                catch(Exception ex)
                {
                    System.Console.WriteLine("Cali stage two catch");
                    System.Console.WriteLine(ex.ToString());
                    await DisplayAlert("Location Error", "Your location could not be found. Please ensure location is enabled and try again.", "Ok");
                }
            }
            else // btnCalibrate.Text == "Complete"
            {
                // Wraps into the open range -180 to 180: 345 becomes -15 and -200 becomes 160. A
                // sum of exactly 180 or -180 matches no branch and leaves the parent's value as it
                // was.
                if(declination + manualDeclination < 180 && declination + manualDeclination > -180)
                {
                    ppage.declination = declination + manualDeclination;
                }
                else if (declination + manualDeclination > 180)
                {
                    ppage.declination = (declination + manualDeclination) - 360;
                }
                else if (declination + manualDeclination < -180)
                {
                    ppage.declination = (declination + manualDeclination) + 360;
                }
                // The value is stored before this page's compass handler and timer are released
                // and the parent's are restarted, so the parent resumes with the new declination.
                await ppage.storeProperties();
                Compass.ReadingChanged -= Compass_ReadingChanged;
                timer.Dispose();

                ppage.initTimer();
                ppage.attachCompass();

                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Returns to the first step, but keeps `declination` and `heading`, so the Android
        /// wraparound test still uses the last computed offset.
        /// </summary>
        public void resetLine(System.Object sender, EventArgs e)
        {
            map.Polylines.Clear();
            map.Pins.Clear();
            btnMinus.IsVisible = false;
            btnPlus.IsVisible = false;
            btnMinusShadow.IsVisible = false;
            btnPlusShadow.IsVisible = false;
            btnCalibrate.Text = "Start Calibration";
            lblInstruction.Text = "Click Start Calibration to begin";
            manualDeclination = 0;
            stage = 0;
        }

        public void showHelp(System.Object sender, EventArgs e)
        {
            string message = "To calibrate your device point the device in a direction, it is recommended that you point at a landmark as a point of reference, and click 'Start Calibration', . Then travel in the direction that you pointed, the further you travel the more accurate the calibration system will be, and click Calibrate Device once you have travelled a sufficient distance. Then use the plus and minus buttons to apply any desired manual corrections before clicking Complete to save the new calibration.";
            DisplayAlert("Device Calibration", message, "Continue");
        }

        /// <summary>
        /// Replaces dirLine with a 1 km line from the camera target along the current heading, and
        /// sets both bearings to that heading.
        /// </summary>
        public async void placeLine()
        {
            // remove old line
            map.Polylines.Remove(dirLine);

            // create new line 
            dirLine = new Polyline
            {
                StrokeColor = Color.Red,
                IsClickable = false
            };
            dirLine.Positions.Add(new Position(map.CameraPosition.Target.Latitude, map.CameraPosition.Target.Longitude));
            Position endPos = this.calculatePosition(new Position(map.CameraPosition.Target.Latitude, map.CameraPosition.Target.Longitude), 1, heading);
            dirLine.Positions.Add(endPos);
            map.Polylines.Add(dirLine);
            lineBearing = heading;
            initialLineBearing = lineBearing;
        }

        /// <summary>
        /// Computes the initial great-circle bearing between two coordinates using the atan2 form.
        /// Atan2 gives -180 to 180, which is shifted into 0 to 360, so -90 becomes 270. A point due
        /// east on the equator gives y greater than 0 and x of 0, so the result is 90.
        /// </summary>
        private async Task<double> calculateBearing(Location start, Location end)
        {
            // Using this link https://stackoverflow.com/questions/3932502/calculate-angle-between-two-latitude-longitude-points to help with calculating bearing
            System.Console.WriteLine("Start loc is: " + start.Latitude.ToString() + ", " + start.Longitude.ToString());
            System.Console.WriteLine("End loc is: " + end.Latitude.ToString() + ", " + end.Longitude.ToString());

            double bearing = 0;

            double radStartLat = start.Latitude * Math.PI / 180;
            double radStartLong = start.Longitude * Math.PI / 180;
            double radEndLat = end.Latitude * Math.PI / 180;
            double radEndLong = end.Longitude * Math.PI / 180;

            double y = Math.Sin(radEndLong - radStartLong) * Math.Cos(radEndLat);
            double x = Math.Cos(radStartLat) * Math.Sin(radEndLat) - Math.Sin(radStartLat) * Math.Cos(radEndLat) * Math.Cos(radEndLong - radStartLong);
            double brng = Math.Atan2(y, x) * 180 / Math.PI;
            bearing = ((brng + 360) % 360);

            System.Console.WriteLine("Calculated bearing of: " + brng.ToString());
            System.Console.WriteLine("Returning bearing of: " + bearing.ToString());

            return bearing;
        }

        // Using this link https://stackoverflow.com/questions/12243898/how-to-calculate-a-point-that-lies-a-certain-distance-and-bearing-from-another to help with calculating end point of line
        private Position calculatePosition(Position start, double dist, double bearing)
        {
            //Assume the radius of the earth is 6372.7976 km
            double R = 6372.7976;

            // Converts kilometres to angular distance in radians; 1 km gives about 0.000157.
            dist = dist / R;

            double lat1 = start.Latitude * Math.PI / 180;
            double lon1 = start.Longitude * Math.PI / 180;
            //Assume a bearing (in degrees) you are heading 
            double bear = bearing * Math.PI / 180;

            //Calculate the new pos
            double newLat = Math.Asin(Math.Sin(lat1) * Math.Cos(dist) + Math.Cos(lat1) * Math.Sin(dist) * Math.Cos(bear));

            // Destination-point formula on a sphere; the longitude is not normalised, so results
            // near the antimeridian can fall outside -180 to 180.
            double newLong = (lon1 + Math.Atan2(Math.Sin(bear) * Math.Sin(dist) * Math.Cos(lat1), Math.Cos(dist) - Math.Sin(lat1) * Math.Sin(newLat)));

            //Done calculating Lat. & Long. so convert to degrees for storage                    
            newLat = (180 / Math.PI) * newLat;
            newLong = (180 / Math.PI) * newLong;

            // Creates the new position
            return new Position(newLat, newLong);
        }

        /// <summary>
        /// Does the same cleanup as Complete but saves nothing, and returns true so the default
        /// back handling does not pop the page a second time.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Compass.ReadingChanged -= Compass_ReadingChanged;
            timer.Dispose();

            ppage.initTimer();
            ppage.attachCompass();

            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Walks from the end toward the front so each value is copied before being overwritten;
        /// the value in the last slot is dropped.
        /// </summary>
        private void headingHistoryShift()
        {
            for (int i = headingHistory.Length - 2; i >= 0; i--)
            {
                headingHistory[i + 1] = headingHistory[i];
            }
        }

        // The math to get the array average is adopted from http://rosettacode.org/wiki/Averages/Arithmetic_mean#C.23
        // The normalization of bearing is adopted from http://stackoverflow.com/questions/1628386/normalise-orientation-between-0-and-360
        //Method to calcualte the average of the array
        private double getArrayAverage(double[] input, double lastReading)
        {
            // Averages the history into 0 to 360. If the average and the newest reading sit on
            // opposite sides of north after adding declination, the plain mean would be wrong (350
            // and 10 average to 180). In that case it returns the newest reading and refills the
            // history with it. The array always holds forty values here, so count is never zero.
            double average = 0;
            int count = 0;

            //Incrementing count of array
            foreach (double heading in input)
            {
                count += 1;
                average += heading;
            }

            // Calculating and normalizing average
            average = ((average / count) + 360) % 360;
            // Brings negative readings into range, so -10 becomes 350.
            lastReading = (lastReading + 360) % 360;

            // If the average and last reading are either side of north, i.e. -90 and 90 degrees.
            if ((average + declination) > 270 && (lastReading + declination) < 90 || ((average + declination) < 90 && (lastReading + declination) > 270 ))
            {
                // Refilling the history means later averages start from this reading alone instead
                // of mixing values from both sides of north.
                average = lastReading;
                // Fill array with the current reading as array variance is no longer usable.
                for(int i = 0; i < headingHistory.Length; i++)
                {
                    headingHistory[i] = lastReading;
                }
            }

            return average;
        }

    }


}
