// Stand-in for Xamarin.Forms: pages, navigation, Application, Device, and the platform side (`Forms`: the
// Android head's Forms.Init/LoadApplication and its main-thread looper), all headless.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page));

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
            Navigation = new PageNavigation(this);
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public INavigation Navigation { get; }

        internal bool IsShown { get; private set; }

        // The pages shown along with this one (a MasterDetailPage's Detail, a NavigationPage's current page).
        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

        internal override IEnumerable<Element> LogicalChildren => ToolbarItems;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"Alert: {title}: {message}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// No dialog is shown: both overloads only print the title and message. This overload
        /// always answers true, as if accept were chosen, while Xamarin.Forms waits for the user's
        /// choice.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Console.WriteLine($"Alert: {title}: {message}");
            return Task.FromResult(true);
        }

        // The platform's back button: true when this page (or one it shows) handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed() => false;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        internal void SendAppearing()
        {
            if (IsShown)
            {
                return;
            }
            IsShown = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            if (!(this is NavigationPage))
            {
                // Printing each appearing page to standard output has no counterpart in
                // Xamarin.Forms. NavigationPage is skipped because its current page prints its own
                // line.
                Console.WriteLine($"Page: {GetType().Name} \"{Title}\"");
            }
            foreach (var child in ShownChildren.ToList())
            {
                child?.SendAppearing();
            }
        }

        // While shown, a page put in another's place makes the old one disappear and the new one appear.
        internal static void Replace(Page old, Page value, bool shown)
        {
            if (shown && !ReferenceEquals(old, value))
            {
                old?.SendDisappearing();
                value?.SendAppearing();
            }
        }

        internal void SendDisappearing()
        {
            if (!IsShown)
            {
                return;
            }
            foreach (var child in ShownChildren.ToList())
            {
                child?.SendDisappearing();
            }
            IsShown = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        // A page's navigation acts on the NavigationPage it is in.
        private sealed class PageNavigation : INavigation
        {
            private readonly Page _page;

            public PageNavigation(Page page)
            {
                _page = page;
            }

            private NavigationPage Host
            {
                get
                {
                    for (Element element = _page; element != null; element = element.Parent)
                    {
                        if (element is NavigationPage navigationPage)
                        {
                            return navigationPage;
                        }
                    }
                    return null;
                }
            }

            private NavigationPage RequiredHost =>
                Host ?? throw new InvalidOperationException("Navigation is only supported inside a NavigationPage.");

            public IReadOnlyList<Page> NavigationStack => Host?.NavigationStack ?? new[] { _page };
            public Task PushAsync(Page page, bool animated) => RequiredHost.PushAsync(page, animated);
            public Task<Page> PopAsync() => RequiredHost.PopAsync();
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        private View _content;

        public View Content
        {
            get => _content;
            set => Adopt(_content = value);
        }

        internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(new[] { _content });
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage));
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage));

        private readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            PushAsync(root, false);
        }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.LastOrDefault();
        public IReadOnlyList<Page> NavigationStack => _stack.ToList();

        internal override IEnumerable<Page> ShownChildren => new[] { CurrentPage };

        internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_stack);

        /// <summary>
        /// The animated argument is ignored and the returned task is already complete. When this
        /// page is shown, the pushed page has appeared before PushAsync returns, while
        /// Xamarin.Forms may animate the transition first.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            CurrentPage?.SendDisappearing();
            _stack.Add(page);
            Adopt(page);
            if (IsShown)
            {
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (_stack.Count < 2)
            {
                return Task.FromResult<Page>(null);
            }
            var popped = CurrentPage;
            popped.SendDisappearing();
            _stack.RemoveAt(_stack.Count - 1);
            if (IsShown)
            {
                CurrentPage.SendAppearing();
            }
            return Task.FromResult(popped);
        }

        // The current page may handle the back press; otherwise it is popped (when there is a page under it).
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
            {
                return true;
            }
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage));
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage));

        private Page _master;
        private Page _detail;

        /// <summary>
        /// IsPresented and MasterBehavior are only stored. Setting IsPresented opens no master pane
        /// and the Master never gets Appearing, because only the Detail is among the shown pages,
        /// unlike Xamarin.Forms, which shows the master pane.
        /// </summary>
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }

        public Page Master
        {
            get => _master;
            set => Adopt(_master = value);
        }

        // Setting the Detail while this page is shown makes the old one disappear and the new one appear.
        public Page Detail
        {
            get => _detail;
            set
            {
                var old = _detail;
                _detail = value;
                Adopt(value);
                Replace(old, value, IsShown);
            }
        }

        internal override IEnumerable<Page> ShownChildren => new[] { _detail };

        internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(new Element[] { _master, _detail });

        protected override bool OnBackButtonPressed() => _detail?.SendBackButtonPressed() ?? false;
    }

    public class Application : Element
    {
        private Page _mainPage;
        private ResourceDictionary _resources;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        internal bool IsLoaded { get; set; }

        // Once the application is loaded, setting MainPage makes the old page disappear and the new one appear.
        public Page MainPage
        {
            get => _mainPage;
            set
            {
                var old = _mainPage;
                _mainPage = value;
                Adopt(value);
                Page.Replace(old, value, IsLoaded);
            }
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        internal override ResourceDictionary LocalResources => _resources;

        internal override IEnumerable<Element> LogicalChildren => new[] { _mainPage };

        protected virtual void OnStart()
        {
        }

        internal void SendStart() => OnStart();
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        // This stand-in is an Android phone.
        public static string RuntimePlatform => Android;

        // Queues the action on the main thread (run when the main loop pumps: Forms.Run / Forms.RunUntil).
        public static void BeginInvokeOnMainThread(Action action) => Forms.Queue.Post(_ => action(), null);
    }

    // The platform side: what Xamarin.Forms.Platform.Android's Forms and the app's activity do on a phone.
    public static class Forms
    {
        private static MainThreadQueue _queue = new MainThreadQueue(-1);

        internal static MainThreadQueue Queue => _queue;

        // Makes the calling thread the main thread, with a fresh queue as its SynchronizationContext, and forgets Application.Current.
        public static void Init()
        {
            // Unlike the Android Forms.Init, which takes the activity and its saved-state bundle,
            // this Init takes no arguments.
            _queue = new MainThreadQueue(Thread.CurrentThread.ManagedThreadId);
            SynchronizationContext.SetSynchronizationContext(_queue);
            Application.Current = null;
        }

        // Starts the application (OnStart), then its MainPage appears.
        public static void LoadApplication(Application application)
        {
            CheckMainThread();
            Application.Current = application ?? throw new ArgumentNullException(nameof(application));
            application.SendStart();
            application.IsLoaded = true;
            application.MainPage?.SendAppearing();
        }

        // Runs the main loop for ever (the host).
        public static void Run() => RunUntil(() => false, Timeout.InfiniteTimeSpan);

        // Runs queued work one item at a time until the condition holds (true) or the timeout passes (false).
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var queue = CheckMainThread();
            SynchronizationContext.SetSynchronizationContext(queue);
            var clock = Stopwatch.StartNew();
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                if (timeout != Timeout.InfiniteTimeSpan && clock.Elapsed >= timeout)
                {
                    return false;
                }
                if (!queue.RunOne())
                {
                    queue.WaitForWork(10);
                }
            }
        }

        private static MainThreadQueue CheckMainThread()
        {
            var queue = _queue;
            if (queue.ThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                throw new InvalidOperationException("Call Forms.Init() first, on the thread that runs the main loop.");
            }
            return queue;
        }
    }

    // The main thread's work queue, which is also that thread's SynchronizationContext.
    internal sealed class MainThreadQueue : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _work = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private readonly AutoResetEvent _posted = new AutoResetEvent(false);

        public MainThreadQueue(int threadId)
        {
            ThreadId = threadId;
        }

        public int ThreadId { get; }

        public override void Post(SendOrPostCallback d, object state)
        {
            _work.Enqueue((d, state));
            _posted.Set();
        }

        public override SynchronizationContext CreateCopy() => this;

        public bool RunOne()
        {
            if (!_work.TryDequeue(out var work))
            {
                return false;
            }
            work.Callback(work.State);
            return true;
        }

        public void WaitForWork(int milliseconds) => _posted.WaitOne(milliseconds);
    }
}
