// Stand-in for the phone (the Android platform's part): starts the app as MainApplication and MainActivity
// do, gives its Application and Window the platform handler MAUI expects, shows Shell's pages (creating them,
// sending appearing), answers alerts, loads WebViews over HTTP, and prints what is shown.
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace PhoneHost;

/// <summary>An alert the app showed, and the button the phone answered it with.</summary>
public sealed record ShownAlert(string Title, string Message, string? Accept, string? Cancel, bool Answer);

/// <summary>A running phone with the app started on it.</summary>
public sealed partial class Phone : IDisposable
{
    static readonly BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly object s_startLock = new();
    static Phone? s_running;

    readonly UiThread _ui;
    readonly Devices _devices;
    readonly List<string> _lines = new();
    readonly List<ShownAlert> _alerts = new();
    readonly List<Exception> _errors = new();
    readonly Queue<bool> _alertAnswers = new();
    readonly Timer _refresh;
    Page? _shownPage;
    bool _disposed;

    Phone(string dataFolder, bool online)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        _devices = new Devices(DataFolder, online, Print);
        _ui = new UiThread("phone-ui", OnUnhandled) { AfterEach = Render };
        _devices.Ui = _ui;
        // The screen refreshes: each tick is a message, after which what became current is shown.
        _refresh = new Timer(_ => _ui.Post(_ => { }, null), null, 100, 100);
    }

    /// <summary>
    /// Switches the phone on and starts the app: installs the device services, builds the app with
    /// <c>MauiProgram.CreateMauiApp()</c>, creates its window and shows Shell's first page. One phone runs at a
    /// time in a process; dispose it before starting the next.
    /// </summary>
    public static Phone Start(string dataFolder, bool online = true) => Start(dataFolder, online, LorbeTo.MauiProgram.CreateMauiApp);

    internal static Phone Start(string dataFolder, bool online, Func<MauiApp> createApp)
    {
        lock (s_startLock)
        {
            if (s_running is not null)
                throw new InvalidOperationException("A phone is already running in this process (MAUI keeps Application.Current and the Shell " +
                    "routes process-wide): dispose it first, and run tests that start phones one at a time, not in parallel.");
            ConsoleTee.Install();
            var phone = new Phone(dataFolder, online);
            s_running = phone;
            ConsoleTee.Line += phone.Record;
            try
            {
                phone._devices.Install();
                phone._ui.InvokeAsync(() => { phone.Boot(createApp); return Task.FromResult(0); }).GetAwaiter().GetResult();
            }
            catch
            {
                phone.Dispose();
                throw;
            }
            return phone;
        }
    }

    /// <summary>The folder holding the phone's stored preferences and secure storage.</summary>
    public string DataFolder { get; }

    public MauiApp App { get; private set; } = null!;
    public Application Application { get; private set; } = null!;
    public Window Window { get; private set; } = null!;

    /// <summary>The app's Shell (the window's page).</summary>
    public Shell Shell => (Shell)Window.Page!;

    /// <summary>The page on screen: Shell's current page, including pushed and modal pages.</summary>
    public Page? CurrentPage => _ui.IsCurrent ? ComputeCurrentPage() : Run(ComputeCurrentPage).GetAwaiter().GetResult();

    /// <summary>Every line the phone printed (PAGE:, ALERT:, WEB:, OPEN:, ...) and the app's SNACKBAR: lines.</summary>
    public IReadOnlyList<string> Lines { get { lock (_lines) return _lines.ToList(); } }

    /// <summary>The alerts shown so far, oldest first.</summary>
    public IReadOnlyList<ShownAlert> Alerts { get { lock (_alerts) return _alerts.ToList(); } }

    /// <summary>Exceptions that escaped the app's own handlers on the UI thread (on a phone: a crash).</summary>
    public IReadOnlyList<Exception> Errors { get { lock (_errors) return _errors.ToList(); } }

    /// <summary>How alerts with two buttons are answered unless <see cref="AnswerNextAlert"/> says otherwise: true presses accept.</summary>
    public bool AlertAnswer { get; set; } = true;

    /// <summary>Answers the next two-button alert with <paramref name="accept"/> (queued, one alert each call).</summary>
    public void AnswerNextAlert(bool accept) { lock (_alertAnswers) _alertAnswers.Enqueue(accept); }

    /// <summary>The button pressed on action sheets; null presses their cancel button.</summary>
    public string? ActionSheetAnswer { get; set; }

    /// <summary>The text typed into prompts; null cancels them.</summary>
    public string? PromptAnswer { get; set; }

    /// <summary>The file handed over when the app picks or captures a photo or file; null: the user cancels.</summary>
    public string? PickedFile { get => _devices.PickedFile; set => _devices.PickedFile = value; }

    /// <summary>What the user says when the app listens (speech to text); null: nothing is heard.</summary>
    public string? SpokenText { get => _devices.SpokenText; set => _devices.SpokenText = value; }

    /// <summary>Whether the user grants the microphone; true unless a test says otherwise.</summary>
    public bool MicrophoneAllowed { get => _devices.MicrophoneAllowed; set => _devices.MicrophoneAllowed = value; }

    /// <summary>Whether the phone has a camera to take a photo with; true unless a test says otherwise.</summary>
    public bool HasCamera { get => _devices.HasCamera; set => _devices.HasCamera = value; }

    /// <summary>URIs the app asked the phone to open in another app (Launcher).</summary>
    public IReadOnlyList<string> OpenedUris => _devices.Opened.ToList();

    /// <summary>Whether the phone has internet; setting it raises Connectivity.ConnectivityChanged on the UI thread.</summary>
    public bool Online { get => _devices.Online; set => _devices.Online = value; }

    /// <summary>The phone's UI thread.</summary>
    public UiThread UiThread => _ui;

    public Task Run(Action action) => _ui.InvokeAsync(() => { action(); return Task.FromResult(0); });
    public Task<T> Run<T>(Func<T> func) => _ui.InvokeAsync(() => Task.FromResult(func()));
    public Task Run(Func<Task> func) => _ui.InvokeAsync(async () => { await func(); return 0; });
    public Task<T> Run<T>(Func<Task<T>> func) => _ui.InvokeAsync(func);

    /// <summary>Waits until <paramref name="condition"/> (checked on the UI thread) holds; throws TimeoutException.</summary>
    public async Task WaitFor(Func<bool> condition, TimeSpan? timeout = null, string? what = null)
    {
        var until = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(15));
        while (!await Run(condition))
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException($"Waited for {what ?? "a condition"}; the page shown is {await Run(() => ComputeCurrentPage()?.GetType().Name)}. Last lines:\n  " +
                    string.Join("\n  ", Lines.TakeLast(15)));
            await Task.Delay(20);
        }
    }

    /// <summary>Waits until a page of type <typeparamref name="T"/> is on screen and returns it.</summary>
    public async Task<T> WaitForPage<T>(TimeSpan? timeout = null) where T : Page
    {
        await WaitFor(() => ComputeCurrentPage() is T, timeout, $"page {typeof(T).Name}");
        return (T)(await Run(ComputeCurrentPage))!;
    }

    /// <summary>Waits until an alert whose title or message contains <paramref name="text"/> has been shown.</summary>
    public async Task<ShownAlert> WaitForAlert(string text, TimeSpan? timeout = null)
    {
        ShownAlert? Find() => Alerts.LastOrDefault(a => a.Title.Contains(text, StringComparison.OrdinalIgnoreCase) || a.Message.Contains(text, StringComparison.OrdinalIgnoreCase));
        await WaitFor(() => Find() is not null, timeout, $"an alert with \"{text}\"");
        return Find()!;
    }

    /// <summary>Waits until the phone printed a line containing <paramref name="text"/> (e.g. a SNACKBAR:).</summary>
    public async Task<string> WaitForLine(string text, TimeSpan? timeout = null)
    {
        await WaitFor(() => Lines.Any(l => l.Contains(text, StringComparison.Ordinal)), timeout, $"a line with \"{text}\"");
        return Lines.Last(l => l.Contains(text, StringComparison.Ordinal));
    }

    /// <summary>Presses the phone's back button.</summary>
    public Task<bool> Back() => Run(() => ((IWindow)Window).BackButtonClicked());

    void Print(string line) => Console.WriteLine(line);

    void Record(string line) { lock (_lines) _lines.Add(line); }

    void OnUnhandled(Exception e)
    {
        lock (_errors) _errors.Add(e);
        Print($"ERROR: {e.GetType().Name}: {e.Message}");
        if (Environment.GetEnvironmentVariable("PHONE_TRACE") is not null) Print(e.ToString());
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _refresh.Dispose();
        try
        {
            if (_ui.IsCurrent) Shutdown();
            else _ui.InvokeAsync(() => { Shutdown(); return Task.FromResult(0); }).Wait(TimeSpan.FromSeconds(10));
        }
        catch (Exception e) { Print($"ERROR: shutting down: {e.Message}"); }
        _ui.Stop(TimeSpan.FromSeconds(5));
        ConsoleTee.Line -= Record;
        lock (s_startLock) if (s_running == this) s_running = null;
    }
}
