// Stand-in for Rg.Plugins.Popup (not served here): a stack of popup pages in front of the current page.
// A popup's Navigation is the app's NavigationPage.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation { }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; }
        public Rg.Plugins.Popup.Animations.ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public sealed class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();
        public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

        /// <summary>
        /// The animate flag is ignored and nothing is displayed: the page is only recorded and sent
        /// Appearing, whereas Rg.Plugins.Popup renders the popup over the app and can animate it.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            page.NavigationProxy.Inner = (INavigation)Application.Current.MainPage;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                stack.Remove(page);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
                await PopAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
    }
}
