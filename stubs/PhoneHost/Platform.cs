// Stands in for Android's side of MAUI: the Essentials services the net10.0 build leaves unimplemented,
// and the window/page handlers (no native views: the screen is shown as text by Driver).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;

namespace PhoneHost;

// Android's SharedPreferences: one JSON file in the phone's data folder, so a restart keeps a login.
sealed class FilePreferences(string file) : IPreferences
{
    readonly Dictionary<string, Dictionary<string, string>> all = File.Exists(file)
        ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file)) : new();

    Dictionary<string, string> Map(string shared)
    {
        if (!all.TryGetValue(shared ?? "", out var m)) all[shared ?? ""] = m = new();
        return m;
    }

    T Locked<T>(string shared, bool save, Func<Dictionary<string, string>, T> f)
    {
        lock (all)
        {
            var r = f(Map(shared));
            if (save) File.WriteAllText(file, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
            return r;
        }
    }

    public bool ContainsKey(string key, string sharedName = null) => Locked(sharedName, false, m => m.ContainsKey(key));
    public void Remove(string key, string sharedName = null) => Locked(sharedName, true, m => m.Remove(key));
    public void Clear(string sharedName = null) => Locked(sharedName, true, m => { m.Clear(); return 0; });

    /// <summary>
    /// MAUI's Preferences accepts only strings, numbers, bool, DateTime and DateTimeOffset, and
    /// throws NotSupportedException for other types. This stub stores any value as its invariant
    /// text.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        if (value == null) { Remove(key, sharedName); return; }
        var s = value switch
        {
            DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
        Locked(sharedName, true, m => m[key] = s);
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        var s = Locked(sharedName, false, m => m.GetValueOrDefault(key));
        if (s == null) return defaultValue;
        object v = typeof(T) == typeof(string) ? s
            : typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture))
            : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(s, CultureInfo.InvariantCulture)
            : Convert.ChangeType(s, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        return (T)v;
    }
}

sealed class Phone : IDeviceInfo, IDeviceDisplay, IAppInfo, IConnectivity, ILauncher, IBrowser, IEmail, IPhoneDialer, IMediaPicker
{
    readonly Action<string> show;
    readonly Version version = typeof(ElnoLin.App).Assembly.GetName().Version;
    public string PhotoPath;

    Phone(Action<string> show) => this.show = show;

    // Hands the platform's services to MAUI's static facades (their setters are internal).
    public static Phone Install(IPreferences preferences, Action<string> show)
    {
        var p = new Phone(show);
        void Set(Type t, string name, object o) => t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [o]);
        Set(typeof(Preferences), "SetDefault", preferences);
        Set(typeof(DeviceInfo), "SetCurrent", p);
        Set(typeof(DeviceDisplay), "SetCurrent", p);
        Set(typeof(AppInfo), "SetCurrent", p);
        Set(typeof(Connectivity), "SetCurrent", p);
        Set(typeof(Launcher), "SetDefault", p);
        Set(typeof(Browser), "SetDefault", p);
        Set(typeof(Email), "SetDefault", p);
        Set(typeof(PhoneDialer), "SetDefault", p);
        Set(typeof(MediaPicker), "SetDefault", p);
        return p;
    }

    // DeviceInfo: an Android phone.
    public string Model => "Pixel 7";
    public string Manufacturer => "Google";
    public string Name => "Pixel 7";
    public string VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    // DeviceDisplay: a 1080x2400 screen at density 2.625.
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    /// <summary>
    /// Handlers added here are dropped, so this event never fires. On a device it fires when the
    /// orientation or the display changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }

    // AppInfo: the app's package, its version from the app assembly.
    public string PackageName => "com.elnolin.elnolin";
    string IAppInfo.Name => "ElnoLin";
    string IAppInfo.VersionString => version.ToString(3);
    Version IAppInfo.Version => version;
    public string BuildString => Math.Max(version.Revision, 1).ToString();
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    public void ShowSettingsUI() => show("opens the app's settings");

    // Connectivity: online over Wi-Fi.
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
    /// <summary>
    /// Handlers added here are dropped, so the phone never goes offline. Essentials raises this
    /// event on each change of the network.
    /// </summary>
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }

    // Launcher, Browser, Email, PhoneDialer: what another app would open.
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Opened(uri.OriginalString);
    public Task<bool> OpenAsync(OpenFileRequest request) => Opened(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Opened(uri.OriginalString);
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Opened(uri.OriginalString);
    public bool IsComposeSupported => true;
    /// <summary>
    /// Only the recipients and the subject are shown. The body, CC, BCC and attachments are
    /// ignored.
    /// </summary>
    public Task ComposeAsync(EmailMessage m) => Opened($"mailto:{string.Join(",", m?.To ?? [])}?subject={m?.Subject}");
    public bool IsSupported => true;
    /// <summary>
    /// Essentials throws on a null or blank number. This stub logs whatever it is given.
    /// </summary>
    public void Open(string number) => Opened("tel:" + number);
    Task<bool> Opened(string what) { show("opens " + what); return Task.FromResult(true); }

    // MediaPicker: the camera and the gallery hand back the file given by `photo`.
    public bool IsCaptureSupported => true;
    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo());
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo());
    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult(Photo() is { } f ? new List<FileResult> { f } : []);
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    FileResult Photo() { show(PhotoPath == null ? "photo picker: no photo given (cancelled)" : "photo picker returns " + PhotoPath); return PhotoPath == null ? null : new FileResult(PhotoPath); }
}

// The app's services plus the platform's alert, action-sheet and prompt delegates, which MAUI 10 asks for by key.
sealed class HostServices(IServiceProvider inner, Driver d) : IKeyedServiceProvider
{
    public object GetService(Type t) => inner.GetService(t);
    public object GetKeyedService(Type t, object key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)d.OnAlert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)d.OnActionSheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)d.OnPrompt,
        _ => (inner as IKeyedServiceProvider)?.GetKeyedService(t, key)
    };
    public object GetRequiredKeyedService(Type t, object key) => GetKeyedService(t, key) ?? throw new InvalidOperationException($"no service {t} for {key}");
}

sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageHandler>())
{
    protected override object CreatePlatformView() => new();
}

// A scroll view's platform side: a ScrollToAsync request scrolls at once and reports the scroll finished.
sealed class ScrollHandler() : ViewHandler<IScrollView, object>(new PropertyMapper<IScrollView, ScrollHandler>(),
    new CommandMapper<IScrollView, ScrollHandler> { [nameof(IScrollView.RequestScrollTo)] = (h, v, a) => Scroll(v, (ScrollToRequest)a) })
{
    protected override object CreatePlatformView() => new();

    // Android animates the scroll unless the request is instant. Here the scroll jumps at once,
    // whatever the request asks for, and reports itself finished in the same step.
    static void Scroll(IScrollView v, ScrollToRequest r)
    {
        ((ScrollView)v).SetScrolledPosition(r.HorizontalOffset, r.VerticalOffset);
        v.ScrollFinished();
    }
}

// Android's named font sizes (XAML FontSize="Medium" etc.), in sp.
sealed class FontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16, NamedSize.Caption => 12,
        NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24, _ => 14
    };
}

// The Android side of MainPage.IAndroidMethods: closing the app ends the phone.
sealed class AndroidMethods(Driver d) : ElnoLin.MainPage.IAndroidMethods
{
    public void CloseApp() => d.Close("the app closed");
}
