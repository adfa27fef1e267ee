// Stand-in for Xamarin.Essentials (not served here): the device's location and compass, set by whoever plays
// the phone (stubs/Host or a test), the main thread, and a Launcher that says what it opens.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers }
    public enum SensorSpeed { UI }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // Great-circle (haversine) distance.
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            const double radians = Math.PI / 180;
            var dLat = (locationEnd.Latitude - locationStart.Latitude) * radians;
            var dLon = (locationEnd.Longitude - locationStart.Longitude) * radians;
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(locationStart.Latitude * radians) * Math.Cos(locationEnd.Latitude * radians) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public static class Geolocation
    {
        // Where the device is; none until the host or a test says.
        public static Location DeviceLocation { get; set; }

        /// <summary>
        /// Both calls read the same set position here, unlike Essentials, where the last-known call
        /// returns a cached fix without taking a new reading.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync() => GetLocationAsync();

        public static Task<Location> GetLocationAsync()
        {
            var here = DeviceLocation;
            return Task.FromResult(here == null ? null : new Location(here.Latitude, here.Longitude));
        }
    }

    public class CompassData
    {
        internal CompassData(double heading) { HeadingMagneticNorth = heading; }
        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        internal CompassChangedEventArgs(CompassData reading) { Reading = reading; }
        public CompassData Reading { get; }
    }

    public static class Compass
    {
        public static bool IsMonitoring { get; private set; }
        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

        /// <summary>
        /// A second Start just leaves monitoring on here, where Essentials throws; speed and filter
        /// are ignored.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed, bool applyLowPassFilter) => IsMonitoring = true;

        // A reading from the sensor, once it has been started.
        public static void SendReading(double headingMagneticNorth)
        {
            if (IsMonitoring)
                ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(headingMagneticNorth)));
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// Posts even when already on the main thread, where Essentials runs the action at once.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var main = Xamarin.Forms.Application.MainContext;
            if (main == null)
                action();
            else
                main.Post(_ => action(), null);
        }
    }

    public static class Launcher
    {
        public static readonly List<string> Opened = new List<string>();

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            Console.WriteLine("Launcher opens " + uri);
            return Task.CompletedTask;
        }
    }
}
