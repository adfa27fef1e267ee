// Stand-in for Sharpnado.Shadows (not served here): a ContentView that would draw shades around its content.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sharpnado.Shades
{
    public class Shade
    {
        public Point Offset { get; set; }
        public double Opacity { get; set; }
        public Color Color { get; set; }
    }

    public class Shadows : ContentView
    {
        /// <summary>
        /// Held here only as a bindable value, rounding nothing; Sharpnado's rounds the drawn
        /// shades by it.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(int));
        public static readonly BindableProperty ShadesProperty = BindableProperty.Create("Shades", typeof(IEnumerable<Shade>));

        public IEnumerable<Shade> Shades { get => (IEnumerable<Shade>)GetValue(ShadesProperty); set => SetValue(ShadesProperty, value); }
    }

    public class SingleShadeExtension : IMarkupExtension
    {
        public Point Offset { get; set; }
        public double Opacity { get; set; }
        public Color Color { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => new[] { new Shade { Offset = Offset, Opacity = Opacity, Color = Color } };
    }
}
