// Stand-in for the phone (the Android platform's part): the device services MAUI Essentials asks the
// platform for, and the microphone the toolkit's speech to text listens with. Preferences and
// SecureStorage keep their values in JSON files under the data folder, so a saved login survives a
// restart; Connectivity can be switched off; the UI thread is a single-thread loop.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using CommunityToolkit.Maui.Media;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace PhoneHost;

/// <summary>
/// The phone's UI thread: one thread running a message loop, with a <see cref="SynchronizationContext"/> that
/// posts to it (so awaits on it come back to it) and the <see cref="IDispatcher"/> MAUI dispatches with.
/// Exceptions escaping a posted callback (async void handlers) are reported, not fatal.
/// </summary>
public sealed class UiThread : SynchronizationContext, IDispatcher
{
    [ThreadStatic] static UiThread? s_current;
    static readonly object s_providerLock = new();
    static bool s_providerSet;

    readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();
    readonly Thread _thread;
    readonly Action<Exception> _onError;

    public UiThread(string name, Action<Exception> onError)
    {
        _onError = onError;
        lock (s_providerLock)
        {
            if (!s_providerSet) DispatcherProvider.SetCurrent(new Provider());
            s_providerSet = true;
        }
        _thread = new Thread(Loop) { Name = name, IsBackground = true };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    /// <summary>Runs after each message the loop handled (the platform's "render" step).</summary>
    public Action? AfterEach { get; set; }

    void Loop()
    {
        s_current = this;
        SetSynchronizationContext(this);
        foreach (var (callback, state) in _queue.GetConsumingEnumerable())
        {
            try { callback(state); }
            catch (Exception e) { _onError(e); }
            try { AfterEach?.Invoke(); }
            catch (Exception e) { _onError(e); }
        }
    }

    public override void Post(SendOrPostCallback d, object? state) => TryPost(d, state);

    /// <summary>Queues a callback; false once the phone is off (then nothing runs any more).</summary>
    bool TryPost(SendOrPostCallback d, object? state)
    {
        try { _queue.Add((d, state)); return true; }
        catch (InvalidOperationException) { return false; }
    }

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsCurrent) { d(state); return; }
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ => { try { d(state); done.SetResult(); } catch (Exception e) { done.SetException(e); } }, null);
        done.Task.GetAwaiter().GetResult();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs <paramref name="work"/> on this thread and completes when the task it returns does.</summary>
    public Task<T> InvokeAsync<T>(Func<Task<T>> work)
    {
        // Already on this thread (a call nested in one that runs here): run it now, as Send does, not after itself.
        if (IsCurrent) { try { return work(); } catch (Exception e) { return Task.FromException<T>(e); } }
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!TryPost(async _ =>
        {
            try { done.SetResult(await work()); }
            catch (Exception e) { done.SetException(e); }
        }, null))
            done.SetException(new ObjectDisposedException("phone", "The phone is switched off."));
        return done.Task;
    }

    /// <summary>Stops the loop once what is queued has run.</summary>
    public void Stop(TimeSpan wait)
    {
        _queue.CompleteAdding();
        if (!IsCurrent) _thread.Join(wait);
    }

    // IDispatcher
    public bool IsDispatchRequired => !IsCurrent;
    public bool Dispatch(Action action) => TryPost(_ => action(), null);
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Post(_ => action(), null), TaskScheduler.Default);
        return true;
    }
    public IDispatcherTimer CreateTimer() => new Timer(this);

    sealed class Provider : IDispatcherProvider
    {
        public IDispatcher? GetForCurrentThread() => s_current;
    }

    sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        System.Threading.Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new System.Threading.Timer(_ => ui.Post(_ =>
            {
                if (_timer is null) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, null), null, Interval, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

/// <summary>The device services, installed into MAUI Essentials' static entry points.</summary>
public sealed class Devices : IPreferences, ISecureStorage, IConnectivity, IAppInfo, ILauncher, IMediaPicker, IFilePicker, IClipboard, ISpeechToText
{
    readonly string _prefsFile, _secureFile;
    readonly object _lock = new();
    readonly Dictionary<string, Dictionary<string, string>> _prefs;
    readonly Dictionary<string, string> _secure;
    readonly Action<string> _print;
    volatile bool _online;
    string? _clipboard;

    public Devices(string dataFolder, bool online, Action<string> print)
    {
        Directory.CreateDirectory(dataFolder);
        _prefsFile = Path.Combine(dataFolder, "preferences.json");
        _secureFile = Path.Combine(dataFolder, "securestorage.json");
        _prefs = Load<Dictionary<string, Dictionary<string, string>>>(_prefsFile);
        _secure = Load<Dictionary<string, string>>(_secureFile);
        _online = online;
        _print = print;
    }

    /// <summary>Where the phone's UI thread is, so ConnectivityChanged is raised there as on a phone.</summary>
    public UiThread? Ui { get; set; }

    /// <summary>Files handed to the app when it asks to pick or capture one; null answers "cancelled".</summary>
    public string? PickedFile { get; set; }

    /// <summary>Whether the phone has a camera (MediaPicker.IsCaptureSupported).</summary>
    public bool HasCamera { get; set; } = true;

    /// <summary>What the user says when the app listens; null: nothing is heard.</summary>
    public string? SpokenText { get; set; }

    /// <summary>Whether the user grants the microphone when the app asks for it.</summary>
    public bool MicrophoneAllowed { get; set; } = true;

    /// <summary>URIs the app asked the phone to open (Launcher).</summary>
    public ConcurrentQueue<string> Opened { get; } = new();

    public void Install()
    {
        SetHook(typeof(Preferences), "SetDefault", this);
        SetHook(typeof(SecureStorage), "SetDefault", this);
        SetHook(typeof(Connectivity), "SetCurrent", this);
        SetHook(typeof(AppInfo), "SetCurrent", this);
        SetHook(typeof(Launcher), "SetDefault", this);
        SetHook(typeof(MediaPicker), "SetDefault", this);
        SetHook(typeof(FilePicker), "SetDefault", this);
        SetHook(typeof(Clipboard), "SetDefault", this);
        SetHook(typeof(SpeechToText), "SetDefault", this);
        SetHook(typeof(DeviceInfo), "SetCurrent", new Handset());
        SetHook(typeof(DeviceDisplay), "SetCurrent", new Handset());
    }

    /// <summary>What the phone is: an Android handset with a 1080x2400 screen.</summary>
    sealed class Handset : IDeviceInfo, IDeviceDisplay
    {
        public string Model => "PhoneHost";
        public string Manufacturer => "LorbeTo";
        public string Name => "phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    static void SetHook(Type type, string method, object implementation) =>
        (type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method)).Invoke(null, [implementation]);

    static T Load<T>(string file) where T : new()
    {
        try { return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) ?? new T() : new T(); }
        catch (JsonException) { return new T(); }
    }

    void Save(string file, object value) => File.WriteAllText(file, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));

    // Preferences: each value is kept as invariant text; DateTime as its binary form, as MAUI does.
    Dictionary<string, string> Shared(string? name)
    {
        name = string.IsNullOrEmpty(name) ? "default" : name;
        if (!_prefs.TryGetValue(name, out var shared)) _prefs[name] = shared = new();
        return shared;
    }

    public bool ContainsKey(string key, string? sharedName = null) { lock (_lock) return Shared(sharedName).ContainsKey(key); }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_lock) { if (Shared(sharedName).Remove(key)) Save(_prefsFile, _prefs); }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_lock) { Shared(sharedName).Clear(); Save(_prefsFile, _prefs); }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_lock)
        {
            if (value is null) Shared(sharedName).Remove(key);
            else Shared(sharedName)[key] = value switch
            {
                DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                DateTimeOffset d => d.ToString("O", CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)!,
            };
            Save(_prefsFile, _prefs);
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        string? text;
        lock (_lock) if (!Shared(sharedName).TryGetValue(key, out text)) return defaultValue;
        try
        {
            object value = typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                : typeof(DateTimeOffset) == typeof(T) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            return (T)value;
        }
        catch (FormatException) { return defaultValue; }
    }

    // SecureStorage
    public Task<string?> GetAsync(string key) { lock (_lock) return Task.FromResult(_secure.TryGetValue(key, out var v) ? v : null); }

    public Task SetAsync(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        lock (_lock) { _secure[key] = value; Save(_secureFile, _secure); }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_lock) { var removed = _secure.Remove(key); if (removed) Save(_secureFile, _secure); return removed; }
    }

    public void RemoveAll() { lock (_lock) { _secure.Clear(); Save(_secureFile, _secure); } }

    // Connectivity
    public bool Online
    {
        get => _online;
        set
        {
            if (_online == value) return;
            _online = value;
            _print($"NETWORK: {(value ? "online" : "offline")}");
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles);
            if (Ui is { } ui) ui.Post(_ => ConnectivityChanged?.Invoke(this, args), null);
            else ConnectivityChanged?.Invoke(this, args);
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles => _online ? [ConnectionProfile.WiFi] : [];
    public NetworkAccess NetworkAccess => _online ? NetworkAccess.Internet : NetworkAccess.None;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    // AppInfo: the version is the app assembly's (its ApplicationDisplayVersion is 1.0).
    static readonly Version s_version = typeof(LorbeTo.MauiProgram).Assembly.GetName().Version ?? new Version(1, 0);
    public string PackageName => "com.lorbeto.app";
    public string Name => "LorbeTo";
    public string VersionString => $"{s_version.Major}.{s_version.Minor}";
    public Version Version => s_version;
    public string BuildString => "1";
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    public void ShowSettingsUI() => _print("SETTINGS: the app's system settings were opened");

    // Launcher: the phone "opens" every URI it is given.
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Opened.Enqueue(uri.ToString()); _print($"OPEN: {uri}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { _print($"OPEN: {request.File?.FullPath}"); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    // MediaPicker and FilePicker: hand over PickedFile, or nothing (the user cancelled).
    FileResult? Picked() => PickedFile is { } path ? PhoneFile.Create(path) : null;
    public bool IsCaptureSupported => HasCamera;
    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked());
    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked() is { } f ? new List<FileResult> { f } : []);
    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked());
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked());
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked() is { } f ? new List<FileResult> { f } : []);
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked());
    public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult(Picked());
    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        Task.FromResult<IEnumerable<FileResult>?>(Picked() is { } f ? [f] : []);

    // Clipboard
    public bool HasText => _clipboard is not null;
    public Task SetTextAsync(string? text) { _clipboard = text; ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
    public Task<string?> GetTextAsync() => Task.FromResult(_clipboard);
    public event EventHandler<EventArgs>? ClipboardContentChanged;

    // Speech to text: the microphone hears SpokenText; nothing heard is a failed recognition.
    public Task<bool> RequestPermissions(CancellationToken cancellationToken = default)
    {
        if (!MicrophoneAllowed) _print("MIC: permission refused");
        return Task.FromResult(MicrophoneAllowed);
    }

    public Task<SpeechToTextResult> ListenAsync(CultureInfo culture, IProgress<string>? recognitionResult, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var heard = SpokenText;
        _print(heard is null ? "MIC: heard nothing" : $"MIC: heard \"{heard}\"");
        if (heard is null) return Task.FromResult(new SpeechToTextResult(null, new InvalidOperationException("No speech was recognised.")));
        recognitionResult?.Report(heard);
        return Task.FromResult(new SpeechToTextResult(heard, null));
    }
}

/// <summary>
/// A file the phone hands to the app, which the app can open and read (FileResult.OpenReadAsync). The platform
/// does this in FileBase's internal PlatformOpenReadAsync, which on plain net10.0 only throws; the phone's
/// FileResult overrides it in a type built at run time, in an assembly that ignores access checks to Essentials.
/// </summary>
public static class PhoneFile
{
    static readonly Lazy<Type> s_type = new(Build);

    public static FileResult Create(string path) => (FileResult)Activator.CreateInstance(s_type.Value, path)!;

    public static Task<Stream> OpenRead(FileBase file) => Task.FromResult<Stream>(File.OpenRead(file.FullPath));

    static Type Build()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PhoneHost.Files"), AssemblyBuilderAccess.Run);
        var module = assembly.DefineDynamicModule("PhoneHost.Files");
        var ignores = module.DefineType("System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute", TypeAttributes.Public | TypeAttributes.Sealed, typeof(Attribute));
        var il = ignores.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes)!);
        il.Emit(OpCodes.Ret);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(ignores.CreateType().GetConstructor([typeof(string)])!, [typeof(FileBase).Assembly.GetName().Name!]));

        var type = module.DefineType("PhoneHost.PhoneFileResult", TypeAttributes.Public | TypeAttributes.Sealed, typeof(FileResult));
        il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)])!);
        il.Emit(OpCodes.Ret);
        var platformOpen = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var open = type.DefineMethod(platformOpen.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        il = open.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(PhoneFile).GetMethod(nameof(OpenRead))!);
        il.Emit(OpCodes.Ret);
        type.DefineMethodOverride(open, platformOpen);
        return type.CreateType();
    }
}
