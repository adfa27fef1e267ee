using Xamarin.Forms;

namespace BuckShot.Custom
{
    //the view that a pin's icon is made from: its image, with a label under it
    public class BindingPinView : StackLayout
    {
        public BindingPinView(string display, string imageSource)
        {
            Children.Add(new Image { Source = imageSource });
            Children.Add(new Label { Text = display });
        }
    }
}
