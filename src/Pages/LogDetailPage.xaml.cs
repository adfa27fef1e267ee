/*
 * Displays the log entry stored in App.selectedLog and lets the user delete it. The constructor
 * sets the unit labels, then setValues fills the shot and target sections. It collapses the grid
 * rows of any section with no coordinates, and works out the target's bearing and distance from
 * the shot position. deleteLog queues the entry in App.deleteLogList and removes it from
 * App.logList. It then drops it locally, posts a delete to the server, or leaves it queued while
 * offline. Afterwards the parent logViewPage is refreshed and this page is popped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Net.Http;
using ModernHttpClient;
using Xamarin.Essentials;

using BuckShot.Models;
using BuckShot.Services;

using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Acr.UserDialogs;

using Plugin.Connectivity;
using Newtonsoft.Json;
using Rollbar;

namespace BuckShot.Pages
{
    public partial class LogDetailPage : ContentPage
    {
        /// <summary>
        /// Chosen by the caller; when true, shown distances are converted from metres to yards.
        /// </summary>
        bool imperialEnabled;
        /// <summary>
        /// Parent list page, refreshed after a delete so the removed entry disappears.
        /// </summary>
        logViewPage logView;
        /// <summary>
        /// App.selectedLog must be set before this page is built. setValues is async void, so the
        /// constructor returns before any awaited bearing result is written.
        /// </summary>
        public LogDetailPage(bool imperialEnabled, logViewPage ppage)
        {
            InitializeComponent();
            this.imperialEnabled = imperialEnabled;
            if (this.imperialEnabled)
            {
                shotDistLabel.Text = "Shot Distance (yd)";
                targetDistLabel.Text = "Target Distance (yd)";
            }
            else
            {
                shotDistLabel.Text = "Shot Distance (m)";
                targetDistLabel.Text = "Target Distance (m)";
            }
            logView = ppage;
            setValues();
        }

        async void setValues()
        {
            LoggingDisplay lg = App.selectedLog;
            // A coordinate of -1 marks a missing fix, so the shot section shows unless both
            // latitude and longitude equal -1; for example lat -1, lon 5 still counts as present.
            if(Math.Abs(lg.shotLat - -1.0) > 0.0 || Math.Abs(lg.shotLon - -1.0) > 0.0) {
                shotDate.Text = lg.shotDate.ToString("MM/dd/yyyy HH:mm");
                shotAnimal.Text = lg.shotAnimal;
                shotLocation.Text = lg.shotLocation;
                shotCoordinates.Text = System.Math.Round(lg.shotLat,8).ToString() + Environment.NewLine + System.Math.Round(lg.shotLon,8).ToString();
                shotBearing.Text = lg.shotBearing.ToString();
                if(imperialEnabled)
                {
                    // Stored distances are metres; 1.0936 gives yards, so 100 m shows as 109.36.
                    shotDist.Text = (lg.shotDist*1.0936).ToString();
                }
                else
                {
                    shotDist.Text = lg.shotDist.ToString();
                }
                shotComments.Text = lg.shotComment;
            }
            else
            {
                // Rows 1 to 9 are collapsed to zero height by replacing each definition in place,
                // which keeps the row count and later indices unchanged.
                for(int i = 1; i < 10; i++)
                {
					displayGrid.RowDefinitions.RemoveAt(i);
					displayGrid.RowDefinitions.Insert(i, new RowDefinition {Height = new GridLength(0)});
				}
            }

            // Uses the same -1 rule as the shot check, applied to the target coordinates.
            if(Math.Abs(lg.targetLat - -1.0) > 0.0 || Math.Abs(lg.targetLon - -1.0) > 0.0) {
                targetDate.Text = lg.targetDate.ToString("MM/dd/yyyy HH:mm");
                targetAnimal.Text = lg.targetAnimal;

                // Bearing and distance to the target are measured from the shot point, so both
                // need shot coordinates.
                if(Math.Abs(lg.shotLat - -1.0) > 0.0 || Math.Abs(lg.shotLon - -1.0) > 0.0) {
                    targetCoordinates.Text = System.Math.Round(lg.targetLat,8).ToString() + Environment.NewLine + System.Math.Round(lg.targetLon,8).ToString();
                    // Fresh Location objects are passed because calculateBearing converts its
                    // arguments to radians in place.
                    targetBearing.Text = (await calculateBearing(new Location(lg.shotLat, lg.shotLon), new Location(lg.targetLat, lg.targetLon))).ToString();
                    targetDist.Text = (Location.CalculateDistance(new Location(lg.shotLat, lg.shotLon), new Location(lg.targetLat, lg.targetLon), DistanceUnits.Kilometers) * 1000).ToString();
                    if(imperialEnabled)
                    {
                        // Kilometres times 1000 gives metres, then times 1.0936 gives yards; 0.5
                        // km becomes 500 m and then 546.8 yd.
                        targetDist.Text = ((Location.CalculateDistance(new Location(lg.shotLat, lg.shotLon), new Location(lg.targetLat, lg.targetLon), DistanceUnits.Kilometers) * 1000)*1.0936).ToString();
                    }
                    else
                    {
                        targetDist.Text = (Location.CalculateDistance(new Location(lg.shotLat, lg.shotLon), new Location(lg.targetLat, lg.targetLon), DistanceUnits.Kilometers) * 1000).ToString();
                    }
                }
                else
                {
                    targetBearingLabel.IsVisible = false;
                    targetBearing.IsVisible = false;
                    targetDist.IsVisible = false;
                    targetDistLabel.IsVisible = false;
                 
                    targetCoordinates.Text = System.Math.Round(lg.targetLat,8).ToString() + Environment.NewLine + System.Math.Round(lg.targetLon,8).ToString();
					// With no shot point, rows 15 and 16 are collapsed along with the hidden
					// bearing and distance views.
					for (int i = 15; i < 17; i++)
					{
						displayGrid.RowDefinitions.RemoveAt(i);
						displayGrid.RowDefinitions.Insert(i, new RowDefinition { Height = new GridLength(0) });
					}
                }
                
                targetComments.Text = lg.targetComment;
            }
            else
            {
                // When the target is missing, rows 10 to 18 are collapsed in the same in-place
                // way.
                for(int i = 10; i < 19; i++)
                {
                    displayGrid.RowDefinitions.RemoveAt(i);
					displayGrid.RowDefinitions.Insert(i, new RowDefinition { Height = new GridLength(0) });
				}
            }

        }

        /// <summary>
        /// Returns the initial great-circle bearing in degrees, from 0 up to but not including 360,
        /// measured clockwise from north. Both arguments are changed to radians. There is no await,
        /// so the work runs synchronously. For example, start (0,0) and end (0,1) give x &gt; 0 and
        /// y = 0, so Atan2 returns 90.
        /// </summary>
        async Task<double> calculateBearing(Location start, Location end)
        {
            Console.WriteLine("Start loc is: " + start.Latitude.ToString() + ", " + start.Longitude.ToString());
            Console.WriteLine("End loc is: " + end.Latitude.ToString() + ", " + end.Longitude.ToString());
            double bearing = 0.0;
            end.Latitude = end.Latitude * (Math.PI / 180);
            end.Longitude = end.Longitude * (Math.PI / 180);
            start.Latitude = start.Latitude * (Math.PI / 180);
            start.Longitude = start.Longitude * (Math.PI / 180);

            // calculate bearing
            double x = Math.Sin(end.Longitude - start.Longitude) * Math.Cos(end.Latitude);
            double y = Math.Cos(start.Latitude) * Math.Sin(end.Latitude) - Math.Sin(start.Latitude) * Math.Cos(end.Latitude)*Math.Cos(end.Longitude-start.Longitude);
            double outBearing = Math.Atan2(x,y) * (180/Math.PI);
            // Atan2 returns values from -180 to 180; adding 360 and taking modulo 360 maps -90 to
            // 270.
            bearing = (outBearing + 360) % 360; // fix bearing
            Console.WriteLine("Calculated bearing of: " + outBearing.ToString());
            Console.WriteLine("Returning bearing of: " + bearing.ToString());


            return bearing;
        }

        void goBack(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
            
        }

        /// <summary>
        /// Returning true marks the press as handled, so the hardware back button uses the same
        /// PopAsync as goBack.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }



        async void deleteLog(System.Object sender, System.EventArgs e)
        {
            // The IDs are copied before the log leaves App.logList; -1 means the entry was never
            // saved to the server.
            int tempShotID = App.selectedLog.shotID;
            int tempTargetID = App.selectedLog.targetID;
            // The entry goes into the delete queue first and is only removed once the server
            // confirms the delete, or when it has no server record.
            App.deleteLogList.Add(App.selectedLog);
            App.logList.Remove(App.selectedLog);
            if(tempShotID == -1 && tempTargetID == -1)
            {
                App.deleteLogList.Remove(App.selectedLog);
                logView.refreshList();
                Navigation.PopAsync();
            }
           else if (CrossConnectivity.Current.IsConnected)
            {
                // make a call to server to delete 

                string routeValue = "/deleteLog";
                using (UserDialogs.Instance.Loading("Deleting...", null, null, true, MaskType.Black))
                {
                    // The body is built by concatenating strings, with both IDs sent as quoted
                    // strings next to the user's token.
                    string jsonValue = "{\"Token\": \"" + App.userInfo.Token + "\",";
                    jsonValue += "\"shotID\":  \"" + tempShotID.ToString() + "\",";
                    jsonValue += "\"targetID\":  \"" + tempTargetID.ToString() + "\"}";
                    StatusResponse response = JsonConvert.DeserializeObject<StatusResponse>(await RestBase.restful(routeValue, null, null, jsonValue, true));

                    // The null-conditional check treats a null response like a failure, so the
                    // entry stays queued for a later cleanDeletedLogs pass.
                    if (response?.Status == "done")
                    {
                        App.deleteLogList.Remove(App.selectedLog); // remove from delete list
                        if (App.deleteLogList.Count > 0)
                        {
                            // If we need to cleanup deleted logs, do it now
                            cleanDeletedLogs();
                        }
                    }
                    // Else THE DELETE FAILED SOMEHOW AND WE SHOULD MOVE ON.

                    Navigation.PopAsync();
                    // The list is refreshed whether or not the server confirmed the delete; the
                    // entry was already removed from App.logList.
                    logView.refreshList();
                }
            }
            else
            {
                // offline
                logView.refreshList();
                // While offline the entry stays in App.deleteLogList, so a later cleanDeletedLogs
                // call can send it.
                Navigation.PopAsync();
            }
        }

        async void cleanDeletedLogs()
        {
            // check connectivity
            if (CrossConnectivity.Current.IsConnected)
            {
                // The loop runs over a copy because confirmed entries are removed from
                // App.deleteLogList, and changing a list while iterating it with foreach throws.
                // Requests are sent one at a time, and each is awaited in turn.
                List<LoggingDisplay> removeList = new List<LoggingDisplay>(App.deleteLogList);
                foreach(LoggingDisplay lg in removeList)
                {
                    string routeValue = "/deleteLog";
                    string jsonValue = "{\"Token\": \"" + App.userInfo.Token + "\",";
                    jsonValue += "\"shotID\":  \"" + lg.shotID.ToString() + "\",";
                    jsonValue += "\"targetID\":  \"" + lg.targetID.ToString() + "\"}";
                    StatusResponse response = JsonConvert.DeserializeObject<StatusResponse>(await RestBase.restful(routeValue, null, null, jsonValue, true));

                    // An entry is removed only on a "done" status; failed entries stay queued for
                    // the next call.
                    if (response?.Status == "done")
                    {
                        App.deleteLogList.Remove(lg); // remove from delete list
                    }
                }
            }
        }


    }
}
