// Stand-in for Xamarin.Forms pages, the navigation stack, the application and Device. The platform part
// (the main thread, timers, answering alerts, the screen size) is played by the host through Device.PlatformServices
// and the "Xamarin.SendAlert" message, as Xamarin.Forms' platforms do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
    }

    public sealed class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();

        public void SetResult(bool result) => Result.TrySetResult(result);
    }

    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";

        public string Title { get => Get<string>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public bool IsAppearing { get; private set; }

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage navigationPage)
                        return navigationPage;
                return Application.Current?.MainPage as NavigationPage;
            }
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public virtual void SendAppearing()
        {
            if (IsAppearing)
                return;
            IsAppearing = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SendDisappearing()
        {
            if (!IsAppearing)
                return;
            IsAppearing = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get { return content; }
            set
            {
                Release(content);
                content = value;
                Adopt(value);
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
    }

    public class NavigationPage : Page, INavigation
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            stack.Add(root);
            Adopt(root);
        }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public Page CurrentPage => stack[stack.Count - 1];
        public Page RootPage => stack[0];
        public IReadOnlyList<Page> NavigationStack => stack.AsReadOnly();
        public override IEnumerable<Element> LogicalChildren => stack;

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// This stub pushes a page that already has a parent or is already on the stack without
        /// complaint, while Xamarin.Forms throws InvalidOperationException for a page that already
        /// has a parent.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            stack.Add(page);
            Adopt(page);
            if (IsAppearing)
            {
                previous.SendDisappearing();
                page.SendAppearing();
            }
            page.Layout(Bounds);
            return Task.FromResult(true);
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count < 2)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            if (IsAppearing)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            CurrentPage.Layout(Bounds);
            Release(page);
            return Task.FromResult(page);
        }

        /// <summary>
        /// In this stub this pops the ordinary navigation stack, the same as PopAsync, since there
        /// is no modal stack; Xamarin.Forms pops a separate modal stack instead.
        /// </summary>
        public Task<Page> PopModalAsync() => PopAsync();

        public override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage.SendAppearing();
        }

        public override void SendDisappearing()
        {
            CurrentPage.SendDisappearing();
            base.SendDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
                return true;
            if (stack.Count < 2)
                return false;
            PopAsync();
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            CurrentPage.Layout(Bounds);
        }
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        ResourceDictionary resources;

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get { return current; }
            set { current = value; }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                var old = mainPage;
                mainPage = value;
                Adopt(value);
                if (old == null)
                    return;
                old.SendDisappearing();
                value.Layout(old.Bounds);
                value.SendAppearing();
            }
        }

        public override IEnumerable<Element> LogicalChildren => mainPage == null ? Enumerable.Empty<Element>() : new Element[] { mainPage };

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();
    }

    namespace Internals
    {
        // What a platform gives Xamarin.Forms: its main thread and its timers.
        public interface IPlatformServices
        {
            void BeginInvokeOnMainThread(Action action);
            void StartTimer(TimeSpan interval, Func<bool> callback);
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        public static Internals.IPlatformServices PlatformServices { get; set; }
        public static TargetIdiom Idiom { get; set; }
        /// <summary>
        /// Settable here, with a fixed default of Android; in Xamarin.Forms RuntimePlatform is
        /// read-only and comes from the running platform.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;

        public static void BeginInvokeOnMainThread(Action action)
        {
            PlatformServices.BeginInvokeOnMainThread(action);
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            PlatformServices.StartTimer(interval, callback);
        }
    }
}
