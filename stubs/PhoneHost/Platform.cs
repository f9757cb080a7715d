// Stand-in for the phone (the Android platform's part): what MAUI's Android handlers would do for the app's
// Application, Window, Shell, alerts and WebViews. Reaches MAUI internals by reflection where it must.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace PhoneHost;

public sealed partial class Phone
{
    IServiceScope? _windowScope;
    IShellContentController? _failedContent;

    /// <summary>What MainApplication.OnCreate and MainActivity.OnCreate/OnResume do, on the UI thread.</summary>
    void Boot(Func<MauiApp> createApp)
    {
        ResetMauiStatics();
        App = createApp();

        var appContext = new MauiContext(App.Services);
        Application = (Application)App.Services.GetRequiredService<IApplication>();
        Application.Handler = new PlatformHandler(appContext);
        Application.DescendantAdded += (_, e) => { if (e.Element is Page page) page.IsPlatformEnabled = true; };
        Application.DescendantAdded += (_, e) => { if (e.Element is IScrollViewController scroll) { scroll.ScrollToRequested -= ScrollTo; scroll.ScrollToRequested += ScrollTo; } };

        _windowScope = App.Services.CreateScope();
        var windowContext = new MauiContext(_windowScope.ServiceProvider);
        _windowScope.ServiceProvider.GetService<IDispatcher>(); // the window scope's dispatcher is this thread's
        Window = (Window)((IApplication)Application).CreateWindow(new ActivationState(windowContext));
        Window.Handler = new PlatformHandler(windowContext);
        SubscribeAlerts();

        var window = (IWindow)Window;
        window.Created();
        window.Activated();
        window.Resumed();
        Render(); // Shell's first page is built and shown before Start returns
    }

    void Shutdown()
    {
        if (Window is IWindow window)
        {
            try
            {
                window.Deactivated();
                window.Stopped();
                window.Destroying();
            }
            catch (Exception e) { Print($"ERROR: closing the window: {e.Message}"); }
        }
        Window?.Handler?.DisconnectHandler();
        Application?.Handler?.DisconnectHandler();
        _windowScope?.Dispose();
        (App as IDisposable)?.Dispose();
        ResetMauiStatics();
    }

    /// <summary>
    /// Forgets the previous app's process-wide state, as the end of its process would:
    /// Application.Current, the Shell routes and the messenger's recipients.
    /// </summary>
    static void ResetMauiStatics()
    {
        Application.Current = null;
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Reset();
        typeof(Routing).GetMethod("Clear", Any)?.Invoke(null, null);
    }

    /// <summary>The page on screen, as Shell (or a plain window page) presents it.</summary>
    Page? ComputeCurrentPage()
    {
        if (Window?.Page is not { } root) return null;
        if (root is Shell shell) return shell.CurrentPage;
        var modal = root.Navigation.ModalStack;
        if (modal.Count > 0) return modal[^1];
        return root is NavigationPage nav ? nav.CurrentPage : root;
    }

    /// <summary>
    /// Runs after each message on the UI thread, as the platform's render step: builds the page of the Shell
    /// item that became current (Shell itself then sends it appearing and navigated-to) and shows it.
    /// </summary>
    void Render()
    {
        if (_disposed || Window is null) return;
        if (Window.Page is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content
            && content.Page is null && content != _failedContent)
        {
            _failedContent = content; // a page that cannot be built is reported once, not on every message
            content.GetOrCreateContent();
            _failedContent = null;
        }
        var page = ComputeCurrentPage();
        if (page is null || page == _shownPage) return;
        _shownPage = page;
        Print($"PAGE: {page.GetType().Name}");
        WatchWebViews(page);
    }

    // WebViews: the platform's browser loads the Source when the page is shown, and on each change. Here
    // the page is fetched over HTTP, raising Navigating for the first URL and each redirect, then Navigated.
    static readonly HttpClient s_web = new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(30) };
    readonly ConditionalWeakTable<WebView, object> _webViews = new();
    readonly ConditionalWeakTable<Page, object> _watchedPages = new();

    void WatchWebViews(Page page)
    {
        if (_watchedPages.TryGetValue(page, out _)) return;
        _watchedPages.Add(page, new());
        foreach (var webView in Descendants(page).OfType<WebView>()) WatchWebView(webView);
        page.DescendantAdded += (_, e) => { if (e.Element is WebView webView) WatchWebView(webView); };
    }

    static IEnumerable<IVisualTreeElement> Descendants(IVisualTreeElement element) =>
        element.GetVisualChildren().SelectMany(child => Descendants(child).Prepend(child));

    void WatchWebView(WebView webView)
    {
        if (_webViews.TryGetValue(webView, out _)) return;
        var state = new int[1]; // the load in progress; a newer Source stops an older load
        _webViews.Add(webView, state);
        void Load() { var load = ++state[0]; _ui.Post(async _ => await LoadWebView(webView, () => state[0] == load), null); }
        webView.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(WebView.Source)) Load(); };
        ((IWebViewController)webView).ReloadRequested += (_, _) => Load();
        if (webView.Source is not null) Load();
    }

    async Task LoadWebView(WebView webView, Func<bool> current)
    {
        var controller = (IWebViewController)webView;
        var source = webView.Source;
        if (source is HtmlWebViewSource html)
        {
            Print($"WEB: (an HTML page of {html.Html?.Length ?? 0} characters; its scripts do not run here)");
            return;
        }
        if (source is not UrlWebViewSource { Url: { } url }) return;
        for (int hop = 0; hop < 20 && current(); hop++)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                Print($"WEB: {url} (cancelled by the app)");
                return;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                Print($"WEB: {url} (not a web address; nothing opens it)");
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Failure));
                return;
            }
            HttpResponseMessage response;
            try { response = await s_web.GetAsync(uri); }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                Print($"WEB: {url} (failed: {e.Message})");
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Failure));
                return;
            }
            using (response)
            {
                Print($"WEB: {url} ({(int)response.StatusCode})");
                if ((int)response.StatusCode is >= 300 and < 400 && response.Headers.Location is { } location)
                {
                    url = new Uri(uri, location).ToString();
                    continue;
                }
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url,
                    response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure));
                return;
            }
        }
    }

    /// <summary>A ScrollView's scroll request: the platform scrolls to the position, then reports the scroll finished.</summary>
    void ScrollTo(object? sender, ScrollToRequestedEventArgs e) => _ui.Post(_ =>
    {
        var scroll = (IScrollViewController)sender!;
        if (e.Mode == ScrollToMode.Position) scroll.SetScrolledPosition(e.ScrollX, e.ScrollY);
        scroll.SendScrollFinished();
    }, null);

    /// <summary>The platform handler of the Application and the Window: its platform element is a plain object.</summary>
    sealed class PlatformHandler : ElementHandler<IElement, object>
    {
        static readonly IPropertyMapper Mapper = new PropertyMapper<IElement, PlatformHandler>();

        public PlatformHandler(IMauiContext context) : base(Mapper) => SetMauiContext(context);

        protected override object CreatePlatformElement() => new();
    }

    // Alerts: the Window's AlertManager hands each request to its subscription, which a platform provides.
    void SubscribeAlerts()
    {
        var manager = typeof(Window).GetProperty("AlertManager", Any)!.GetValue(Window)!;
        var subscriptionType = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription", true)!;
        var proxy = DispatchProxy.Create(subscriptionType, typeof(AlertSubscription));
        ((AlertSubscription)proxy).Phone = this;
        manager.GetType().GetField("_subscription", Any)!.SetValue(manager, proxy);
    }

    /// <summary>Implements MAUI's internal IAlertManagerSubscription.</summary>
    public class AlertSubscription : DispatchProxy
    {
        internal Phone Phone = null!;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            switch (method!.Name)
            {
                case "OnAlertRequested": Phone.ShowAlert((AlertArguments)args![1]!); break;
                case "OnActionSheetRequested": Phone.ShowActionSheet((ActionSheetArguments)args![1]!); break;
                case "OnPromptRequested": Phone.ShowPrompt((PromptArguments)args![1]!); break;
            }
            return null;
        }
    }

    void ShowAlert(AlertArguments a)
    {
        bool answer = false;
        if (a.Accept is not null)
            lock (_alertAnswers) answer = _alertAnswers.Count > 0 ? _alertAnswers.Dequeue() : AlertAnswer;
        lock (_alerts) _alerts.Add(new ShownAlert(a.Title ?? "", a.Message ?? "", a.Accept, a.Cancel, answer));
        Print($"ALERT: {a.Title}: {a.Message} [{(answer ? a.Accept : a.Cancel)}]");
        _ui.Post(_ => a.SetResult(answer), null); // the user reads it, then presses a button
    }

    void ShowActionSheet(ActionSheetArguments a)
    {
        var answer = ActionSheetAnswer ?? a.Cancel;
        Print($"ACTIONSHEET: {a.Title}: {string.Join(" | ", a.Buttons)} [{answer}]");
        _ui.Post(_ => a.SetResult(answer), null);
    }

    void ShowPrompt(PromptArguments a)
    {
        Print($"PROMPT: {a.Title}: {a.Message} [{PromptAnswer ?? a.Cancel}]");
        _ui.Post(_ => a.SetResult(PromptAnswer), null);
    }
}

/// <summary>Copies what is written to the console to the running phone's <see cref="Phone.Lines"/>.</summary>
sealed class ConsoleTee : TextWriter
{
    static ConsoleTee? s_installed;
    readonly TextWriter _inner;
    readonly StringBuilder _line = new();

    ConsoleTee(TextWriter inner) => _inner = inner;

    public static event Action<string>? Line;

    public static void Install()
    {
        // Once per process (Console.Out is then SetOut's synchronized wrapper, never the tee itself), writing to
        // stdout directly: tees nested over earlier Console.Outs deadlocked with the console's own lock on Console.Out.
        if (s_installed is not null) return;
        s_installed = new ConsoleTee(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        Console.SetOut(s_installed);
    }

    public override Encoding Encoding => _inner.Encoding;

    public override void Write(char value)
    {
        lock (_line)
        {
            _inner.Write(value);
            if (value == '\n')
            {
                var text = _line.ToString().TrimEnd('\r');
                _line.Clear();
                Line?.Invoke(text);
            }
            else _line.Append(value);
        }
    }

    public override void Write(string? value) { foreach (var c in value ?? "") Write(c); }
    public override void WriteLine(string? value) { lock (_line) { Write(value); Write('\n'); } }
    public override void Flush() => _inner.Flush();
}
