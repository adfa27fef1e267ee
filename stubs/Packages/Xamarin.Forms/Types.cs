// Stand-in for Xamarin.Forms (not served here): the value types, converters and small helpers that the app uses.
using System;
using System.Globalization;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a) { R = r; G = g; B = b; A = a; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color Default => new Color(-1, -1, -1, -1);
        public static Color Transparent => new Color(1, 1, 1, 0);
        public static Color White => FromHex("FFFFFF");
        public static Color Black => FromHex("000000");
        public static Color Silver => FromHex("C0C0C0");
        public static Color Gray => FromHex("808080");
        public static Color Red => FromHex("FF0000");

        /// <summary>
        /// Reads only RRGGBB or AARRGGBB, so "#80FF0000" gives A 128/255 ≈ 0.50, R 1, G 0, B 0; the
        /// three- and four-digit forms that Xamarin.Forms reads make Substring throw here.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            Func<int, double> part = i => Convert.ToInt32(hex.Substring(i, 2), 16) / 255.0;
            return hex.Length == 8 ? new Color(part(2), part(4), part(6), part(0)) : new Color(part(0), part(2), part(4), 1);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public sealed class LayoutOptions
    {
        readonly string name;
        LayoutOptions(string name) { this.name = name; }
        public override string ToString() => name;

        public static readonly LayoutOptions Start = new LayoutOptions("Start");
        public static readonly LayoutOptions Center = new LayoutOptions("Center");
        public static readonly LayoutOptions End = new LayoutOptions("End");
        public static readonly LayoutOptions Fill = new LayoutOptions("Fill");
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions("StartAndExpand");
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions("CenterAndExpand");
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions("EndAndExpand");
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions("FillAndExpand");
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
    }

    public enum Aspect { AspectFit, AspectFill }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
        internal static double Number(string value) => double.Parse(value.Trim(), CultureInfo.InvariantCulture);
    }

    public class PointTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value.Split(',');
            return new Point(Number(parts[0]), Number(parts[1]));
        }
    }

    public class FontSizeConverter : TypeConverter
    {
        /// <summary>
        /// Named sizes are fixed numbers here rather than asked of the platform as in
        /// Xamarin.Forms; names such as Title or Body reach the number parse and throw.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            switch (value.Trim())
            {
                case "Micro": return 10.0;
                case "Small": return 14.0;
                case "Default": case "Medium": return 17.0;
                case "Large": return 22.0;
                default: return Number(value);
            }
        }
    }

    public class CornerRadiusTypeConverter : TypeConverter
    {
        /// <summary>
        /// Gives a double from a single number; Xamarin.Forms makes a CornerRadius and also reads a
        /// comma-separated value per corner.
        /// </summary>
        public override object ConvertFromInvariantString(string value) => Number(value);
    }

    public class ImageSourceConverter : TypeConverter
    {
        /// <summary>
        /// Every string becomes a file source here; Xamarin.Forms makes a UriImageSource from an
        /// absolute http or https address.
        /// </summary>
        public override object ConvertFromInvariantString(string value) => (ImageSource)value;
    }

    public class ImageSource
    {
        public string File { get; private set; }
        public static implicit operator ImageSource(string file) => new ImageSource { File = file };
        public override string ToString() => File;
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        // This stand-in plays an Android phone.
        public static string RuntimePlatform => Android;

        public static void OpenUri(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri.ToString());
    }

    public class Command<T> : ICommand
    {
        readonly Action<T> execute;
        public Command(Action<T> execute) { this.execute = execute; }
        /// <summary>
        /// Subscriptions are dropped here; the Xamarin.Forms Command keeps them and raises the
        /// event from ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute((T)parameter);
    }

    public interface IConfigPlatform { }
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool));

        // No safe-area insets on the Android phone this stand-in plays.
        public static Thickness SafeAreaInsets(IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> config) => new Thickness();
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Compile }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions options) { }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }
}
