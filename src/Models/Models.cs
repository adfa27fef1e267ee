/*
 * Plain data holders with no behaviour beyond two computed properties. They cover server reply
 * shapes for status and login, the signed-in user kept in App.userInfo, a shot, a target, and the
 * shot-history entry held in App.logList. LoggingDisplay is the type the rest of the app changes
 * in place: App.updateLog fills its target fields, and its display properties compare shotDate
 * with App.defaultDate to tell whether the entry has a shot. logStorage and GetLogsModel each hold
 * a list of these entries under a property named logs, so both take the same JSON shape.
 */
using System;
using System.Collections.Generic;

namespace BuckShot.Models
{
    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class StatusResponse
    {
        public string Status { get; set; }
    }

    public class LoginResult
    {
        public string Status { get; set; }
        public int User_ID { get; set; }
        public string Token { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public int Subscription { get; set; }
        public string Subscription_name { get; set; }
        public int featureSet_ID { get; set; }
        public DateTime startDate { get; set; }
        public int Renew_period { get; set; }
    }

    /// <summary>
    /// The signed-in user as the app keeps it, holding the same fields LoginResult carries apart
    /// from Status and Renew_period, with the feature set given as a plain number (App.freeSub
    /// marks the free one).
    /// </summary>
    public class UserStorage
    {
        public UserStorage(string uname, string email, int sub, string subName, int feats, DateTime start, int user_id, string token)
        {
            Username = uname;
            Email = email;
            Subscripiton = sub;
            Subscription_name = subName;
            featureSet = feats;
            startDate = start;
            User_ID = user_id;
            Token = token;
        }

        public string Username { get; set; }
        public string Email { get; set; }
        public int Subscripiton { get; set; }
        public string Subscription_name { get; set; }
        public int featureSet { get; set; }
        public DateTime startDate { get; set; }
        public int User_ID { get; set; }
        public string Token { get; set; }
    }

    public class ShotInfo
    {
        public ShotInfo(double lat, double lon, double bearing, double shotDist, DateTime shotDate, string animal, string location, string comment, int logID)
        {
            this.lat = lat;
            this.lon = lon;
            this.bearing = bearing;
            this.shotDist = shotDist;
            this.shotDate = shotDate;
            this.animal = animal;
            this.location = location;
            this.comment = comment;
            this.logID = logID;
        }

        public double lat { get; set; }
        public double lon { get; set; }
        public double bearing { get; set; }
        public double shotDist { get; set; }
        public DateTime shotDate { get; set; }
        public string animal { get; set; }
        public string location { get; set; }
        public string comment { get; set; }
        public int logID { get; set; }
    }

    public class TargetInfo
    {
        public TargetInfo(int shotID, double lat, double lon, int target_type, DateTime targetDate, string animal, string comment)
        {
            this.shotID = shotID;
            this.lat = lat;
            this.lon = lon;
            this.target_type = target_type;
            this.targetDate = targetDate;
            this.animal = animal;
            this.comment = comment;
        }

        public int shotID { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public int target_type { get; set; }
        public DateTime targetDate { get; set; }
        public string animal { get; set; }
        public string comment { get; set; }
    }

    //One entry of the shot history: a shot, its target, or both. An id of -1 is one the server has not given yet,
    //and a log without a shot or a target holds -1 for its place and App.defaultDate for its date.
    public class LoggingDisplay
    {
        /// <summary>
        /// With no parameterless constructor, a Newtonsoft.Json read of this type goes through this
        /// one and matches each parameter to a JSON key by name, so a parameter renamed away from
        /// its property leaves that property at its default.
        /// </summary>
        public LoggingDisplay(int shotID, int shotIndex, double shotLat, double shotLon, DateTime shotDate, int shotDist, double shotBearing,
            string shotAnimal, string shotLocation, string shotComment, int targetID, int targetIndex, double targetLat, double targetLon,
            DateTime targetDate, string targetAnimal, string targetComment, bool tableIDs)
        {
            this.shotID = shotID;
            this.shotIndex = shotIndex;
            this.shotLat = shotLat;
            this.shotLon = shotLon;
            this.shotDate = shotDate;
            this.shotDist = shotDist;
            this.shotBearing = shotBearing;
            this.shotAnimal = shotAnimal;
            this.shotLocation = shotLocation;
            this.shotComment = shotComment;
            this.targetID = targetID;
            this.targetIndex = targetIndex;
            this.targetLat = targetLat;
            this.targetLon = targetLon;
            this.targetDate = targetDate;
            this.targetAnimal = targetAnimal;
            this.targetComment = targetComment;
            this.tableIDs = tableIDs;
        }

        /// <summary>
        /// App.updateLog matches a target to this log by shotID, or by shotIndex (the shot's index
        /// on the map) while shotID is still -1.
        /// </summary>
        public int shotID { get; set; }
        public int shotIndex { get; set; }
        public double shotLat { get; set; }
        public double shotLon { get; set; }
        public DateTime shotDate { get; set; }
        /// <summary>
        /// An int, unlike ShotInfo.shotDist, so a fractional distance must be converted before it
        /// is stored here.
        /// </summary>
        public int shotDist { get; set; }
        public double shotBearing { get; set; }
        public string shotAnimal { get; set; }
        public string shotLocation { get; set; }
        public string shotComment { get; set; }
        public int targetID { get; set; }
        public int targetIndex { get; set; }
        /// <summary>
        /// App.updateLog reads either coordinate differing from -1 as an existing target. A log
        /// holding -1, -1 takes a target, while one holding, for example, 45.2, -93.1 refuses a
        /// second target for the same shot.
        /// </summary>
        public double targetLat { get; set; }
        public double targetLon { get; set; }
        public DateTime targetDate { get; set; }
        public string targetAnimal { get; set; }
        public string targetComment { get; set; }
        /// <summary>
        /// App.updateLog sets this to false whenever it attaches a target.
        /// </summary>
        public bool tableIDs { get; set; }

        //what the history list shows: the shot's, or the target's where the log has no shot
        public string displayDate => (shotDate == App.defaultDate ? targetDate : shotDate).ToString("MM/dd/yyyy");
        /// <summary>
        /// As with displayDate, a log whose shotDate equals App.defaultDate shows the target's
        /// animal; a log with a real shot date shows the shot's animal even when it also has a
        /// target.
        /// </summary>
        public string displayAnimal => shotDate == App.defaultDate ? targetAnimal : shotAnimal;
    }

    /// <summary>
    /// Stores the caller's list itself, not a copy, so later changes to that list show here too.
    /// </summary>
    public class logStorage
    {
        public logStorage(List<LoggingDisplay> logs)
        {
            this.logs = logs;
        }

        public List<LoggingDisplay> logs { get; set; }
    }

    /// <summary>
    /// If the JSON read into this has no logs key, logs stays null rather than empty.
    /// </summary>
    public class GetLogsModel
    {
        public List<LoggingDisplay> logs { get; set; }
    }
}
