// Stand-in for Xamarin.Forms.GoogleMaps (not served here): a Map that holds its state and draws nothing.
// Camera moves complete at once; taps, drags of pins and of the map, and the My Location button are raised by whoever
// plays the user.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        [JsonConstructor]
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + ", " + Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
    }

    public struct Distance
    {
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, double radiusMeters) { Center = center; Radius = radiusMeters; }
        internal Position Center { get; }
        internal double Radius { get; }
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius.Meters);
    }

    public sealed class Bounds
    {
        Bounds(Position southWest, Position northEast) { SouthWest = southWest; NorthEast = northEast; }
        public Position SouthWest { get; }
        public Position NorthEast { get; }

        public static Bounds FromPositions(IEnumerable<Position> positions)
        {
            var list = positions.ToList();
            return new Bounds(new Position(list.Min(p => p.Latitude), list.Min(p => p.Longitude)),
                              new Position(list.Max(p => p.Latitude), list.Max(p => p.Longitude)));
        }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing = 0, double tilt = 0)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }
        public Position Target { get; }
        public double Zoom { get; }
        public double Bearing { get; }
        public double Tilt { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(Func<CameraPosition, CameraPosition> move) { Move = move; }
        internal Func<CameraPosition, CameraPosition> Move { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate(c => position);

        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(c => new CameraPosition(position, c.Zoom, c.Bearing, c.Tilt));

        // Centres the bounds, zoomed out until they fit.
        public static CameraUpdate NewBounds(Bounds bounds, int padding)
        {
            // The padding is ignored, so the bounds fill the view edge to edge, unlike the
            // library, which leaves that many pixels around them.
            var center = new Position((bounds.SouthWest.Latitude + bounds.NorthEast.Latitude) / 2, (bounds.SouthWest.Longitude + bounds.NorthEast.Longitude) / 2);
            var span = Math.Max(bounds.NorthEast.Latitude - bounds.SouthWest.Latitude, bounds.NorthEast.Longitude - bounds.SouthWest.Longitude);
            return new CameraUpdate(c => new CameraPosition(center, Math.Min(21, Math.Log(360 / Math.Max(span, 1e-6), 2)), c.Bearing, c.Tilt));
        }
    }

    public enum MapType { Terrain, None }
    public enum PinType { Generic, Place, SearchResult }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(object source) { Source = source; }
        internal object Source { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromView(View view) => new BitmapDescriptor(view);
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(color);
    }

    public class Pin
    {
        public object Tag { get; set; }
        public PinType Type { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public bool IsDraggable { get; set; }
    }

    public class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public object Tag { get; set; }
        public Color StrokeColor { get; set; }
        public bool IsClickable { get; set; }
        public event EventHandler Clicked;

        // A tap on the line.
        public void SendTap() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Circle
    {
        public Position Center { get; set; }
        public Distance Radius { get; set; }
        public Color FillColor { get; set; }
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }

    public sealed class UiSettings
    {
        public bool CompassEnabled { get; set; }
        public bool RotateGesturesEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
        public bool ScrollGesturesEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; }
        public bool TiltGesturesEnabled { get; set; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public class PinDragEventArgs : EventArgs
    {
        internal PinDragEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
    }

    public class SelectedPinChangedEventArgs : EventArgs { }
    public class MyLocationButtonClickedEventArgs : EventArgs { }
    public class CameraMoveStartedEventArgs : EventArgs { }
    public class CameraIdledEventArgs : EventArgs { }

    public class Map : View
    {
        public static readonly BindableProperty MyLocationEnabledProperty = BindableProperty.Create("MyLocationEnabled", typeof(bool));

        Pin selectedPin;

        public Map()
        {
            // Removing the selected pin clears the selection.
            Pins.CollectionChanged += (s, e) =>
            {
                if (selectedPin != null && !Pins.Contains(selectedPin))
                    SelectedPin = null;
            };
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public ObservableCollection<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();
        public ObservableCollection<Circle> Circles { get; } = new ObservableCollection<Circle>();
        public UiSettings UiSettings { get; } = new UiSettings();
        public MapType MapType { get; set; }
        public bool MyLocationEnabled { get => (bool)GetValue(MyLocationEnabledProperty); set => SetValue(MyLocationEnabledProperty, value); }

        // Until it is moved, the camera looks at the map's default target.
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(0, 0), 2);

        public CameraUpdate InitialCameraUpdate { set => CameraPosition = value.Move(CameraPosition); }

        public Pin SelectedPin
        {
            get => selectedPin;
            set
            {
                if (selectedPin == value)
                    return;
                selectedPin = value;
                SelectedPinChanged?.Invoke(this, new SelectedPinChangedEventArgs());
            }
        }

        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;
        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<PinDragEventArgs> PinDragEnd;
        public event EventHandler<MyLocationButtonClickedEventArgs> MyLocationButtonClicked;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        /// <summary>
        /// Moves made in code raise neither CameraMoveStarted nor CameraIdled here, while on a
        /// device both fire for them too; only SendDrag raises them.
        /// </summary>
        public Task MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Move(CameraPosition);
            return Task.CompletedTask;
        }

        public Task AnimateCamera(CameraUpdate update) => MoveCamera(update);
        /// <summary>
        /// The duration is ignored and the camera jumps at once, where the library animates over
        /// it.
        /// </summary>
        public Task AnimateCamera(CameraUpdate update, TimeSpan duration) => MoveCamera(update);

        // The zoom at which the radius fills half the screen's width.
        public void MoveToRegion(MapSpan span, bool animate = true)
        {
            // The animate flag is ignored, so the move is always immediate, unlike the library.
            CameraPosition = new CameraPosition(span.Center, Math.Log(40075016.686 / (2 * span.Radius), 2), CameraPosition.Bearing, CameraPosition.Tilt);
        }

        // A tap on a pin: left unhandled, it selects the pin.
        public void SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
                SelectedPin = pin;
        }

        public void SendPinDragEnd(Pin pin, Position position)
        {
            pin.Position = position;
            PinDragEnd?.Invoke(this, new PinDragEventArgs(pin));
        }

        // A drag by the user's finger: the camera starts moving, comes to rest over the new centre, and idles.
        public void SendDrag(Position target)
        {
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs());
            CameraPosition = new CameraPosition(target, CameraPosition.Zoom, CameraPosition.Bearing, CameraPosition.Tilt);
            CameraIdled?.Invoke(this, new CameraIdledEventArgs());
        }

        public void SendMyLocationButtonClicked() => MyLocationButtonClicked?.Invoke(this, new MyLocationButtonClickedEventArgs());
    }
}
