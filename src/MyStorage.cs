/*
 * Declares plain data holders with no behaviour: a fixed-size marker store built from parallel
 * arrays, a pin record, a price record, and two settings classes whose members match except that
 * properties adds miscCount.
 */
namespace BuckShot
{
    /// <summary>
    /// Each array is allocated with exactly 1000 slots, so valid indexes run from 0 to 999 and a
    /// higher index throws IndexOutOfRangeException.
    /// </summary>
    public class markerStorage
    {
        public PinInfo[] endPins = new PinInfo[1000];
        public PinInfo[] targetPins = new PinInfo[1000];
        /// <summary>
        /// Only the outer array exists at first; each inner Position array stays null until one is
        /// assigned.
        /// </summary>
        public Xamarin.Forms.GoogleMaps.Position[][] lineLocs = new Xamarin.Forms.GoogleMaps.Position[1000][];
        public double[] headings = new double[1000];
        public string[] lineMessages = new string[1000];
        /// <summary>
        /// Unset slots read false here, 0 in headings, and null in the reference-typed arrays.
        /// </summary>
        public bool[] active = new bool[1000];
        public Models.ShotInfo[] shotInfos = new Models.ShotInfo[1000];
        public Models.TargetInfo[] targetInfos = new Models.TargetInfo[1000];
        public PinInfo[] miscPins = new PinInfo[1000];
        public string[] miscInfos = new string[1000];


        public markerStorage()
        {
        }
    }
    public class oldProperties
    {
        public double declination { get; set; }
        public bool activeRotate { get; set; }
        public bool shotPinEnabled { get; set; }
        public bool navigationEnabled { get; set; }
        public int markerIncrement { get; set; }
        public int shotCount { get; set; }
        public int targetCount { get; set; }
        public bool hintShown { get; set; }
        public bool imperialEnabled { get; set; }

        public oldProperties()
        {

        }
    }
    /// <summary>
    /// Holds its values in public fields rather than properties, and the string fields start as
    /// null.
    /// </summary>
    public class PinInfo
    {
        public string Tag;
        public string Label;
        public string Address;
        public Xamarin.Forms.GoogleMaps.Position Position;

        public PinInfo()
        {
        }
    }
    public class PricesStorage
    {
        /// <summary>
        /// Prices are kept as strings, so no numeric parsing or formatting happens here.
        /// </summary>
        public string monthly { get; set; }
        public string seasonally { get; set; }
        public string annually { get; set; }
        public Plugin.InAppBilling.ItemType type { get; set; }

        public PricesStorage()
        {

        }
    }
    public class properties
    {
        public double declination { get; set; }
        public bool activeRotate { get; set; }
        public bool shotPinEnabled { get; set; }
        public bool navigationEnabled { get; set; }
        public int markerIncrement { get; set; }
        public int shotCount { get; set; }
        public int targetCount { get; set; }
        public int miscCount { get; set; }
        public bool hintShown { get; set; }
        public bool imperialEnabled { get; set; }

        public properties()
        {

        }
    }
}
