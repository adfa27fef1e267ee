using System;
using System.Collections.Generic;
using System.Threading;
using BuckShot.Models;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace BuckShot
{
    public class App : Application
    {
        //the app's server, put before every route by RestBase
        public static string serverAddress = "http://127.0.0.1:5080";

        public static UserStorage userInfo;
        public static List<LoggingDisplay> logList = new List<LoggingDisplay>();
        public static List<LoggingDisplay> deleteLogList = new List<LoggingDisplay>();
        public static LoggingDisplay selectedLog;

        //the date a log holds where it has no shot or no target
        public static DateTime defaultDate = new DateTime(1970, 1, 1);

        //the free feature set
        public static int freeSub = 0;

        public static SemaphoreSlim semaphoreFile = new SemaphoreSlim(1, 1);

        public static string monthlyText = "";
        public static string seasonalText = "";
        public static string annualText = "";
        public static ItemType correctType = ItemType.InAppPurchase;
        public static string payload = "";
        public static List<(string, string)> symbolList = new List<(string, string)> { ("USD", "$"), ("EUR", "€"), ("GBP", "£"), ("ZAR", "R") };

        public App()
        {
            MainPage = new NavigationPage(new MainPage());
        }

        //attach a target to the log of the shot it is linked to, found by the shot's server id or, before it has one,
        //by its index on the map. False where that log already has a target: the target is then logged alone.
        public static bool updateLog(int shotKey, int targetID, int targetIndex, double lat, double lon, DateTime date, string animal, string comment)
        {
            foreach (LoggingDisplay log in logList)
            {
                if (log.shotID == shotKey || (log.shotID == -1 && log.shotIndex == shotKey))
                {
                    if (log.targetLat != -1 || log.targetLon != -1)
                    {
                        return false;
                    }
                    log.targetID = targetID;
                    log.targetIndex = targetIndex;
                    log.targetLat = lat;
                    log.targetLon = lon;
                    log.targetDate = date;
                    log.targetAnimal = animal;
                    log.targetComment = comment;
                    log.tableIDs = false;
                    return true;
                }
            }
            return false;
        }
    }
}
