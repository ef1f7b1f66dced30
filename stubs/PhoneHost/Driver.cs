// Stands in for the phone: starts the app as Android does, answers what the platform answers, shows the top page
// as numbered text and plays a finger on it. The console (Program.cs) and the tests both drive this class.
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using InputRadio = InputKit.Shared.Controls.RadioButton;
using Calendar = CalendarView.MAUI.CalendarView;
using Switch = Microsoft.Maui.Controls.Switch;

namespace PhoneHost;

public sealed class Driver : IDisposable
{
    public readonly string DataDir, ApiUrl;
    readonly UiLoop loop = new();
    readonly Phone phone;
    readonly Queue<string> answers = new();
    readonly List<string> fresh = [];
    volatile Alert alert;
    string wrongAnswer;
    MauiContext context;

    public Window Window { get; private set; }
    public ElnoLin.App App { get; private set; }
    public bool Closed { get; private set; }
    /// <summary>Everything the phone showed besides pages: answered alerts, toasts, "opens URL", notifications.</summary>
    public List<string> Log { get; } = [];
    public List<string> Alerts { get; } = [];
    public List<string> Toasts { get; } = [];
    public string LastAlert => Alerts.LastOrDefault();
    /// <summary>A test fails at once on an alert it queued no answer for; the console waits for the next line instead.</summary>
    public bool Interactive { get; set; }
    public int QueuedAnswers => answers.Count;

    /// <summary>Makes the phone: its data folder and the platform services (Preferences can be set before Start).</summary>
    public Driver(string dataDir = null, string apiUrl = null)
    {
        DataDir = dataDir ?? Environment.GetEnvironmentVariable("ELNOLIN_PHONE_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".elnolin-phone");
        ApiUrl = (apiUrl ?? Environment.GetEnvironmentVariable("ELNOLIN_API_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');
        Directory.CreateDirectory(DataDir);
        phone = Phone.Install(new FilePreferences(Path.Combine(DataDir, "preferences.json")), Show);
        DispatcherProvider.SetCurrent(loop);
        CommunityToolkit.Maui.Alerts.Toast.Shown -= OnToast;
        CommunityToolkit.Maui.Alerts.Toast.Shown += OnToast;
        HttpWatch.Start();
    }

    /// <summary>Starts the app as Android does, and waits until the first screen is still.</summary>
    public void Start()
    {
        var tokenFile = Path.Combine(DataDir, "push-token");
        if (!File.Exists(tokenFile)) File.WriteAllText(tokenFile, Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant());
        ElnoLin.GlobalVar.RegId = File.ReadAllText(tokenFile).Trim();
        ElnoLin.GlobalVariables.basicURL = ApiUrl + "/dev/api/v1/";
        ElnoLin.GlobalVariables.imgBasicURL = ApiUrl;
        DependencyService.RegisterSingleton<ElnoLin.MainPage.IAndroidMethods>(new AndroidMethods(this));
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
        loop.Invoke(() =>
        {
            var mauiApp = ElnoLin.MauiProgram.CreateMauiApp();
            context = new MauiContext(new HostServices(mauiApp.Services, this));
            App = (ElnoLin.App)mauiApp.Services.GetRequiredService<IApplication>();
            Window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
            var h = new WindowHandler();
            h.SetMauiContext(context);
            Window.Handler = h;
            Window.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Window.Page)) Attach(Window.Page); };
            Window.DescendantAdded += (s, e) => Attach(e.Element);
            Attach(Window.Page);
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
            return 0;
        });
        WaitIdle();
    }

    // Pages and scroll views get their platform side as they join the window.
    void Attach(Element e)
    {
        if (e == null) return;
        foreach (var x in ((IVisualTreeElement)e).GetVisualTreeDescendants().Prepend(e).OfType<VisualElement>())
        {
            // On a device every view gets a handler. Here only pages and scroll views get one, so
            // every other view keeps a null Handler.
            if (x.Handler != null || x is not (Page or ScrollView)) continue;
            IViewHandler h = x is Page ? new PageHandler() : new ScrollHandler();
            h.SetMauiContext(context);
            x.Handler = h;
        }
    }

    public void Close(string why) { Closed = true; Show(why); }

    public void Dispose() { loop.Stop(); CommunityToolkit.Maui.Alerts.Toast.Shown -= OnToast; }

    // ---- what the screen shows

    void Show(string line) { lock (fresh) { Log.Add(line); fresh.Add(line); } }
    void OnToast(string text) { Toasts.Add(text); Show("toast: " + text); }

    /// <summary>Top page: the top popup or modal page, else the window's page.</summary>
    public Page Top => loop.Invoke(() => Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page);
    public T TopAs<T>() where T : Page => Top as T ?? throw new InvalidOperationException($"top page is {Top.GetType().Name}, not {typeof(T).Name}");

    /// <summary>Runs code on the UI thread and waits until the screen is still.</summary>
    public T Run<T>(Func<T> f) { var r = loop.Invoke(f); WaitIdle(); return r; }
    public void Run(Action a) => Run(() => { a(); return 0; });

    /// <summary>Waits until, for 150 ms, no work is posted, no async handler is unfinished, no HTTP call is open and no
    /// animation runs; returns at once on an open alert (a test without a queued answer fails with its text).</summary>
    public void WaitIdle(int timeoutMs = 30000)
    {
        var sw = Stopwatch.StartNew();
        long quietSince = Environment.TickCount64;
        var ticker = context?.Services.GetService<Microsoft.Maui.Animations.IAnimationManager>()?.Ticker;
        while (true)
        {
            if (loop.Crash is { } crash) { loop.Crash = null; throw new InvalidOperationException("the app crashed: " + crash.Message, crash); }
            if (wrongAnswer is { } wrong) { wrongAnswer = null; throw new ArgumentException(wrong); }
            if (alert != null)
            {
                if (!Interactive) throw new InvalidOperationException("unanswered alert: " + alert.Text);
                if (Environment.TickCount64 - loop.LastWork >= 150) return;
            }
            else if (loop.Pending > 0 || HttpWatch.Open > 0 || ticker?.IsRunning == true) quietSince = Environment.TickCount64;
            else if (Environment.TickCount64 - Math.Max(quietSince, loop.LastWork) >= 150) return;
            if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("the screen did not settle");
            Thread.Sleep(10);
        }
    }

    /// <summary>The events not yet shown and the top page as numbered text.</summary>
    public string Screen()
    {
        var sb = new System.Text.StringBuilder();
        lock (fresh) { foreach (var l in fresh) sb.AppendLine(">> " + l); fresh.Clear(); }
        return sb + PageText();
    }

    string PageText()
    {
        var sb = new System.Text.StringBuilder();
        loop.Invoke(() =>
        {
            sb.AppendLine("== " + (Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page).GetType().Name);
            foreach (var i in Items()) sb.AppendLine($"{i.N,3}. {new string(' ', i.Depth * 2)}{i.Line}");
            return 0;
        });
        if (alert != null) sb.AppendLine("!! " + alert.Text + (Interactive ? "   (answer with a button)" : ""));
        return sb.ToString();
    }

    public record Item(int N, Element E, string Text, string Line, int Depth, ListView List = null, int Row = -1);

    /// <summary>The visible elements of the top page in tree order, numbered as Screen() prints them.</summary>
    public List<Item> Items() => loop.Invoke(() =>
    {
        var page = Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page;
        var names = new Dictionary<Element, string>();
        for (var t = page.GetType(); t != typeof(Page) && t != null; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                if (f.GetValue(page) is Element e && e != page) names.TryAdd(e, f.Name);
        var items = new List<Item>();
        Walk(page is ContentPage cp ? cp.Content : page, 0, false, items, names);
        return items;
    });

    void Walk(Element e, int depth, bool inTap, List<Item> items, Dictionary<Element, string> names, ListView list = null, int row = -1)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        var name = names.GetValueOrDefault(e) is { } n ? "#" + n + " " : "";
        var off = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
        var tap = Tappable(e) ? " <tap>" : "";
        string text = null, line = null;
        void Add(string t, string l) { text = t; line = l; items.Add(new Item(items.Count + 1, e, t, l, depth, list, row)); }
        switch (e)
        {
            case Label l:
                if (!inTap || tap != "") Add(LabelText(l), $"Label {name}\"{Cut(LabelText(l))}\"{tap}");
                return;
            case Button b: Add(b.Text, $"Button {name}\"{b.Text}\"{off} <tap>"); return;
            case ImageButton ib: Add(name.Trim(), $"ImageButton {name}({Source(ib.Source)}){off} <tap>"); return;
            case Image im: if (tap != "" || name != "") Add(name.Trim(), $"Image {name}({Source(im.Source)}){tap}"); return;
            case Entry en: Add(en.Text, $"Entry {name}\"{(en.IsPassword ? new string('•', en.Text?.Length ?? 0) : en.Text)}\" [{en.Placeholder}]{off}"); return;
            case Editor ed: Add(ed.Text, $"Editor {name}\"{Cut(ed.Text)}\" [{ed.Placeholder}]{off}"); return;
            case Picker pk: Add(pk.SelectedIndex >= 0 ? pk.Items[pk.SelectedIndex] : "", $"Picker {name}\"{(pk.SelectedIndex >= 0 ? pk.Items[pk.SelectedIndex] : "")}\" of [{string.Join(", ", pk.Items)}] {pk.Title}{off}"); return;
            case DatePicker dp: Add($"{dp.Date:yyyy-MM-dd}", $"DatePicker {name}{dp.Date:yyyy-MM-dd}{off}"); return;
            case TimePicker tp: Add($"{tp.Time:hh\\:mm}", $"TimePicker {name}{tp.Time:hh\\:mm}{off}"); return;
            case Switch sw: Add(sw.IsToggled ? "on" : "off", $"Switch {name}{(sw.IsToggled ? "on" : "off")}{off} <tap>"); return;
            case CheckBox cb: Add(cb.IsChecked ? "[x]" : "[ ]", $"CheckBox {name}{(cb.IsChecked ? "[x]" : "[ ]")}{off} <tap>"); return;
            case RadioButton rb: Add(rb.Content?.ToString(), $"RadioButton {name}{(rb.IsChecked ? "(o)" : "( )")} \"{rb.Content}\"{off} <tap>"); return;
            case InputRadio ir: Add(ir.Text, $"Radio {name}{(ir.IsChecked ? "(o)" : "( )")} \"{ir.Text}\"{off} <tap>"); return;
            case Calendar cv: Add($"{cv.SelectedDate:yyyy-MM-dd}", $"Calendar {name}{cv.SelectedDate:yyyy-MM-dd} (from {cv.MinSelectedDate:yyyy-MM-dd} to {cv.MaxSelectedDate:yyyy-MM-dd})"); return;
            case ActivityIndicator ai: if (ai.IsRunning) Add("", $"ActivityIndicator {name}running"); return;
            case ListView lv:
                var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                Add(name.Trim(), $"ListView {name}({cells.Count} rows)");
                for (int i = 0; i < cells.Count; i++)
                {
                    var c = cells[i];
                    var rowText = c is TextCell tc ? tc.Text + (tc.Detail is { Length: > 0 } dt ? " | " + dt : "") : c is ViewCell vc ? Texts(vc.View) : c.BindingContext?.ToString();
                    items.Add(new Item(items.Count + 1, c, rowText, $"row \"{Cut(rowText)}\" <tap>", depth + 1, lv, i));
                    if (c is ViewCell v2) Walk(v2.View, depth + 2, true, items, names, lv, i);
                }
                return;
            case ScrollView sv: Add(name.Trim(), $"ScrollView {name}(scroll)"); break;
            default:
                if (tap != "") { Add(Texts(e), $"{e.GetType().Name} {name}\"{Cut(Texts(e))}\"{tap}"); inTap = true; }
                break;
        }
        foreach (var c in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
            Walk(c, text != null ? depth + 1 : depth, inTap, items, names, list, row);
    }

    static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
    static string Source(ImageSource s) => s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : s?.GetType().Name;
    static string Cut(string s) => s == null ? "" : (s = Regex.Replace(s, @"\s+", " ").Trim()).Length > 100 ? s[..100] + "…" : s;

    static string LabelText(Label l)
    {
        var t = l.Text ?? string.Concat(l.FormattedText?.Spans.Select(s => s.Text) ?? []);
        return l.TextType == TextType.Html ? WebUtility.HtmlDecode(Regex.Replace(t ?? "", "<[^>]+>", " ")) : t;
    }

    static string Texts(Element e)
    {
        var parts = new List<string>();
        void Go(Element x)
        {
            if (x is VisualElement { IsVisible: false }) return;
            if (x is Label l) parts.Add(LabelText(l));
            else if (x is Button b) parts.Add(b.Text);
            else if (x is InputView iv && !string.IsNullOrEmpty(iv.Text)) parts.Add(iv.Text);
            foreach (var c in ((IVisualTreeElement)x).GetVisualChildren().OfType<Element>()) Go(c);
        }
        Go(e);
        return string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
    }

    /// <summary>An element of the top page: its number on the screen, its x:Name, or its text (exact, else contained).</summary>
    public Item Find(string target)
    {
        var items = Items();
        target = target.Trim();
        var hit = int.TryParse(target, out var n) ? items.FirstOrDefault(i => i.N == n)
            : items.FirstOrDefault(i => i.Line.Contains("#" + target + " "))
            ?? items.FirstOrDefault(i => string.Equals(i.Text?.Trim(), target, StringComparison.OrdinalIgnoreCase))
            ?? items.FirstOrDefault(i => i.E is InputView iv && string.Equals(iv.Placeholder?.Trim(), target, StringComparison.OrdinalIgnoreCase))
            ?? items.FirstOrDefault(i => i.Text?.Contains(target, StringComparison.OrdinalIgnoreCase) == true);
        return hit ?? throw new ArgumentException($"nothing on the screen is '{target}'\n{PageText()}");
    }

    public Element Element(string target) => Find(target).E;
    public T Element<T>(string target) where T : Element => Find(target).E as T ?? throw new ArgumentException($"'{target}' is not a {typeof(T).Name}");

    // ---- fingers

    /// <summary>Taps an element: clicks a button, fires its (or its nearest container's) tap gesture, toggles a check, taps a list row.</summary>
    public void Tap(string target) => Tap(target, 1);
    /// <summary>Two taps in quick succession (e.g. a double tap on a list row).</summary>
    public void DoubleTap(string target) => Tap(target, 2);

    void Tap(string target, int times)
    {
        var it = Find(target);
        Run(() => { for (var i = 0; i < times; i++) Once(); });
        void Once()
        {
            var e = it.E;
            // On a phone a finger on a disabled control does nothing. Here the tap throws, so a
            // test learns that it hit a disabled control.
            if (e is VisualElement { IsEnabled: false }) throw new InvalidOperationException($"'{target}' is disabled");
            switch (e)
            {
                case Cell c: it.List.NotifyRowTapped(it.Row, c); return;
                case Button or ImageButton: ((IButton)e).Pressed(); ((IButton)e).Released(); ((IButton)e).Clicked(); return;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return;
                case RadioButton rb: rb.IsChecked = true; return;
            }
            for (var x = e; x != null && x is not Page; x = x.Parent)
                if (x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } g)
                {
                    // SendTapped raises the recognizer at once and ignores NumberOfTapsRequired. A
                    // recognizer that wants two taps therefore fires on a single Tap, and fires
                    // twice on DoubleTap, unlike on a device. Only the first tap recognizer of the
                    // nearest view with one is used.
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(g, [v, null]);
                    return;
                }
            throw new InvalidOperationException($"'{target}' does nothing when tapped");
        }
    }
    public void Tap(int n) => Tap(n.ToString());

    public void Type(string target, string text)
    {
        var it = Find(target);
        Run(() =>
        {
            if (it.E is not InputView iv) throw new InvalidOperationException($"'{target}' is not a text field");
            if (!iv.IsEnabled || iv.IsReadOnly) throw new InvalidOperationException($"'{target}' can't be typed into");
            // A keyboard changes the text key by key and raises TextChanged for each key. Here the
            // whole text is set in one step, so TextChanged fires once, and Type raises no
            // Completed.
            iv.Text = text;
        });
    }
    public void Type(int n, string text) => Type(n.ToString(), text);

    /// <summary>Picks a Picker item or a list row, by its text or its 1-based position.</summary>
    public void Pick(string target, string item)
    {
        var it = Find(target);
        int Index(IList<string> texts) => texts.Select((t, i) => (t, i)).FirstOrDefault(x => string.Equals(x.t?.Trim(), item.Trim(), StringComparison.OrdinalIgnoreCase), (null, -1)).Item2 is var i and >= 0 ? i
            : int.TryParse(item, out var k) && k >= 1 && k <= texts.Count ? k - 1 : throw new ArgumentException($"no '{item}' in [{string.Join(", ", texts)}]");
        if (it.E is Picker pk) { Run(() => pk.SelectedIndex = Index(pk.Items)); return; }
        var lv = it.E as ListView ?? it.List ?? throw new InvalidOperationException($"'{target}' is not a picker or a list");
        var rows = Items().Where(x => x.List == lv && x.E is Cell).ToList();
        Tap(rows[Index(rows.Select(r => r.Text).ToList())].N.ToString());
    }

    public void Date(string target, string yyyyMMdd)
    {
        var d = DateTime.ParseExact(yyyyMMdd.Trim(), "yyyy-MM-dd", null);
        var it = Find(target);
        Run(() =>
        {
            if (it.E is DatePicker dp) dp.Date = d;
            else if (it.E is Calendar cv) { cv.SelectedDate = d; if (cv.SelectedDate != d) throw new InvalidOperationException($"{yyyyMMdd} can't be selected"); }
            else throw new InvalidOperationException($"'{target}' is not a date picker");
        });
    }

    public void Time(string target, string hhmm)
    {
        var t = TimeSpan.ParseExact(hhmm.Trim(), "hh\\:mm", null);
        var it = Find(target);
        Run(() => { if (it.E is TimePicker tp) tp.Time = t; else throw new InvalidOperationException($"'{target}' is not a time picker"); });
    }

    /// <summary>Scrolls a ScrollView (the first one when no target is given) to its end, raising Scrolled.</summary>
    public void Scroll(string target = null)
    {
        var sv = (string.IsNullOrWhiteSpace(target) ? Items().FirstOrDefault(i => i.E is ScrollView)?.E : Find(target).E) as ScrollView
            ?? throw new InvalidOperationException("no scroll view there");
        // On a device a scroll passes through intermediate positions. Here it jumps to the end in
        // one step, so Scrolled reports a single position.
        Run(() => sv.SetScrolledPosition(sv.ScrollX, Math.Max(sv.ContentSize.Height - sv.Height, 0)));
    }

    /// <summary>The hardware back button; unhandled, Android closes the app.</summary>
    public void Back() => Run(() => { if (!((IWindow)Window).BackButtonClicked()) Close("back: the app closed"); });

    /// <summary>The file the camera or gallery hands back from now on (null: the user cancels).</summary>
    public void Photo(string path)
    {
        if (path != null && !File.Exists(path)) throw new FileNotFoundException(path);
        phone.PhotoPath = path == null ? null : Path.GetFullPath(path);
    }

    /// <summary>A push notification arrives and is tapped: the platform's receiver calls App.showalert, then App.OpenPage.</summary>
    public void Notify(string type, string patientId, string title, string message)
    {
        var payload = new Dictionary<string, string> { ["title"] = title, ["description"] = message, ["type"] = type, ["patientId"] = patientId };
        var aps = payload.ToDictionary(p => (object)("messageFrom.payload." + p.Key), p => (object)p.Value);
        var full = System.Text.Json.JsonSerializer.Serialize(new { messageFrom = new { payload } });
        Show($"notification: {title} | {message}");
        Run(() => { App.showalert(aps, full); App.OpenPage(type, patientId); });
    }

    // ---- alerts, action sheets, prompts

    sealed record Alert(string Text, string[] Buttons, bool Prompt, Action<string> Done);

    /// <summary>Answers the open alert with a button's text (or a prompt's input), or queues the answer for the next one.</summary>
    public void Answer(params string[] buttons)
    {
        foreach (var b in buttons)
        {
            Alert a;
            lock (answers) { if ((a = alert) == null) answers.Enqueue(b); alert = null; }
            if (a == null) continue;
            Reply(a, b);
            WaitIdle();
        }
    }

    // A wrong button leaves the alert open and the error for WaitIdle to report.
    void Reply(Alert a, string answer)
    {
        var b = a.Buttons.FirstOrDefault(x => string.Equals(x, answer.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? (int.TryParse(answer, out var k) && k >= 1 && k <= a.Buttons.Length && !a.Prompt ? a.Buttons[k - 1] : null);
        if (b == null && !a.Prompt) { alert = a; wrongAnswer = $"'{answer}' is not a button of: {a.Text}"; return; }
        Show($"{a.Text} -> {b ?? answer}");
        loop.Enqueue(() => a.Done(b ?? answer));
    }

    Task<T> Ask<T>(string text, string[] buttons, bool prompt, Func<string, T> result)
    {
        var tcs = new TaskCompletionSource<T>();
        var a = new Alert(text, buttons.Where(b => b != null).ToArray(), prompt, s => tcs.TrySetResult(result(s)));
        Alerts.Add(text);
        string answer = null;
        // A device dialog waits for a finger. Here the task completes only when Answer supplies a
        // button, at once if an answer is already queued. Queued answers go to the alerts in the
        // order they open, and a queued wrong answer leaves its alert open.
        lock (answers) if (!answers.TryDequeue(out answer)) alert = a;
        if (answer != null) Reply(a, answer);
        return tcs.Task;
    }

    internal Task<bool> OnAlert(Page page, AlertArguments a) =>
        Ask($"alert \"{a.Title}\" \"{a.Message}\" {Buttons(a.Accept, a.Cancel)}", [a.Accept, a.Cancel], false, s => s == a.Accept);

    internal Task<string> OnActionSheet(Page page, ActionSheetArguments a) =>
        Ask($"choose \"{a.Title}\" {Buttons([.. a.Buttons, a.Destruction, a.Cancel])}", [.. a.Buttons, a.Destruction, a.Cancel], false, s => s);

    /// <summary>
    /// Only Cancel counts as a button here. Any other answer, even the Accept button's own text,
    /// comes back as the typed input, whereas on a device Accept returns the field's text.
    /// InitialValue, MaxLength and Keyboard are ignored, so nothing pre-fills or limits the input.
    /// </summary>
    internal Task<string> OnPrompt(Page page, PromptArguments a) =>
        Ask($"prompt \"{a.Title}\" \"{a.Message}\" [{a.Placeholder}] {Buttons(a.Accept, a.Cancel)} (type the text)", [a.Cancel], true, s => s == a.Cancel ? null : s);

    static string Buttons(params string[] b) => string.Join(" ", b.Where(x => x != null).Select(x => $"[{x}]"));

    // ---- the console's commands

    /// <summary>Runs one console command (or answers the open alert) and returns what the phone shows next.</summary>
    public string Exec(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return "";
        if (alert != null) { Answer(line); return Screen(); }
        var w = line.Split(' ', 2);
        var rest = w.Length > 1 ? w[1].Trim() : "";
        var a = rest.Split(' ', 2);
        var arg2 = a.Length > 1 ? a[1] : "";
        switch (w[0].ToLowerInvariant())
        {
            case "tap": Tap(rest); break;
            case "doubletap": DoubleTap(rest); break;
            case "type": Type(a[0], arg2); break;
            case "pick": Pick(a[0], arg2); break;
            case "date": Date(a[0], arg2); break;
            case "time": Time(a[0], arg2); break;
            case "scroll": Scroll(rest); break;
            case "back": Back(); break;
            case "photo": Photo(rest); break;
            case "notify":
                var p = rest.Split(' ', 3);
                var tm = (p.Length > 2 ? p[2] : "").Split('|', 2);
                Notify(p[0], p.Length > 1 ? p[1] : "", tm[0].Trim(), tm.Length > 1 ? tm[1].Trim() : "");
                break;
            case "fingerfail": Plugin.Fingerprint.CrossFingerprint.NextTouchFails = true; break;
            case "show": break;
            case "quit": Close("quit"); return "";
            default: throw new ArgumentException("commands: tap N, doubletap N, type N text, pick N item, date N yyyy-MM-dd, time N HH:mm, scroll N, back, photo PATH, notify TYPE PATIENTID TITLE|MESSAGE, fingerfail, show, quit");
        }
        return Screen();
    }
}

// Counts the HTTP calls in flight: HttpClient reports each request's start (on the calling thread) and stop.
sealed class HttpWatch : System.Diagnostics.Tracing.EventListener
{
    public static int Open;
    static HttpWatch watch;

    public static void Start() => watch ??= new HttpWatch();

    protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
    {
        if (source.Name == "System.Net.Http") EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
    }

    protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
    {
        if (e.EventName == "RequestStart") Interlocked.Increment(ref Open);
        else if (e.EventName == "RequestStop") Interlocked.Decrement(ref Open);
    }
}
