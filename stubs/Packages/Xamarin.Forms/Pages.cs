// Stand-in for Xamarin.Forms (not served here): pages, navigation, alerts and the application.
// Alerts and action sheets wait in Alert.Pending until whoever plays the user (stubs/Host or a test) answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    // A page's Navigation: it holds the pushes made before the page stands in a NavigationPage, as on a phone.
    sealed class NavigationProxy : INavigation
    {
        readonly List<Page> pending = new List<Page>();
        INavigation inner;

        internal INavigation Inner
        {
            get => inner;
            set
            {
                inner = value;
                foreach (var page in pending.ToList())
                    inner.PushAsync(page);
                pending.Clear();
            }
        }

        public IReadOnlyList<Page> NavigationStack => inner?.NavigationStack ?? new Page[0];

        public Task PushAsync(Page page)
        {
            if (inner == null)
            {
                pending.Add(page);
                return Task.CompletedTask;
            }
            return inner.PushAsync(page);
        }

        public Task<Page> PopAsync() => inner?.PopAsync() ?? Task.FromResult<Page>(null);
    }

    public class Alert
    {
        public static readonly List<Alert> Pending = new List<Alert>();

        readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>();
        internal Alert(string title, string message, params string[] buttons)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToArray();
        }

        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }
        internal Task<string> Answered => answer.Task;

        // The user presses the button with this text.
        public void Answer(string button)
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException("No button '" + button + "' on " + Title);
            lock (Pending) Pending.Remove(this);
            answer.SetResult(button);
        }

        internal static Task<string> Show(Alert alert)
        {
            lock (Pending) Pending.Add(alert);
            return alert.Answered;
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness));

        internal readonly NavigationProxy NavigationProxy = new NavigationProxy();

        public INavigation Navigation => NavigationProxy;
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(new Alert(title, message, cancel));

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await Alert.Show(new Alert(title, message, accept, cancel)) == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Alert.Show(new Alert(title, null, buttons.Concat(new[] { destruction, cancel }).ToArray()));
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // The hardware back button.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal virtual void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => null;
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        /// <summary>
        /// Content set after BindingContext gets no context here until BindingContext is set again;
        /// Xamarin.Forms gives new content the inherited context at once.
        /// </summary>
        internal override IEnumerable<BindableObject> LogicalChildren => new[] { Content };
    }

    public class NavigationPage : Page, INavigation
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), true);

        readonly List<Page> stack = new List<Page>();
        bool shown;

        public NavigationPage(Page root)
        {
            NavigationProxy.Inner = this;
            stack.Add(root);
            root.NavigationProxy.Inner = this;
        }

        public Page CurrentPage => stack[stack.Count - 1];
        public IReadOnlyList<Page> NavigationStack => stack;

        public Task PushAsync(Page page)
        {
            var leaving = CurrentPage;
            stack.Add(page);
            page.NavigationProxy.Inner = this;
            if (shown)
            {
                leaving.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (stack.Count < 2)
                return Task.FromResult<Page>(null);
            var leaving = CurrentPage;
            stack.Remove(leaving);
            if (shown)
            {
                leaving.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            return Task.FromResult(leaving);
        }

        // The back button goes to the page in view, and pops it where that page leaves it unhandled.
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
                return true;
            return PopAsync().Result != null;
        }

        internal override void SendAppearing()
        {
            shown = true;
            CurrentPage.SendAppearing();
        }
    }

    public class Application
    {
        // The thread that the application was started on, where MainThread runs its work.
        internal static SynchronizationContext MainContext;
        Page mainPage;

        public Application()
        {
            Current = this;
            MainContext = SynchronizationContext.Current;
        }

        public static Application Current { get; set; }

        // Setting MainPage shows it, as the phone's platform would.
        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage = value;
                value.SendAppearing();
            }
        }
    }
}
