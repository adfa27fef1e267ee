// Stand-in for Xam.Plugins.Forms.ImageCircle (not served here): an Image that would be drawn round.
namespace ImageCircle.Forms.Plugin.Abstractions
{
    /// <summary>
    /// None of the real CircleImage's border or fill properties exist here.
    /// </summary>
    public class CircleImage : Xamarin.Forms.Image { }
}
