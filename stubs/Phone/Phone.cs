// The stand-in Android phone. It plays Xamarin.Forms' Android platform (platform services, one main
// thread with a SynchronizationContext, timers, alerts, modal navigation) so that the real App runs as
// on a phone, shows the screen as text after every change and takes the commands a user would give.
// Its folder is the phone: address book, pictures, received files, permissions, push token, settings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContactTransfer2;
using ContactTransfer2.DepServices;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using PermissionMSG = ContactTransfer2.Models.PermissionMSG;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone : IPlatformServices, ISystemResourcesProvider
    {
        public string Folder { get; }
        public bool Stopped { get; private set; }
        /// <summary>
        /// The screen as last shown.
        /// </summary>
        public string Screen { get; private set; } = "";
        /// <summary>
        /// The addresses the app asked to open and the ads it asked for, in order.
        /// </summary>
        public List<string> Events { get; } = new List<string>();
        public TextWriter Output { get; set; } = Console.Out;
        public int WaitSeconds { get; set; } = 60;

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly ConcurrentDictionary<Timer, bool> _timers = new ConcurrentDictionary<Timer, bool>();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly PhoneNavigation _navigation = new PhoneNavigation();
        Thread _mainThread;
        App _app;

        public Phone(string folder)
        {
            Folder = Path.GetFullPath(folder);
        }

        public string PathOf(string name) => Path.Combine(Folder, name);

        public void Start()
        {
            Directory.CreateDirectory(PathOf("Pictures"));
            Directory.CreateDirectory(PathOf("Received"));
            Xamarin.Essentials.Platform.Init(Folder, OpenUri);
            // The app's log (Utilities.Log) goes to app.log in the phone's folder.
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(PathOf("app.log")));
            System.Diagnostics.Trace.AutoFlush = true;
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IContactUtils>(new ContactUtils(this));
            DependencyService.RegisterSingleton<IPhotoUtils>(new PhotoUtils(this));
            DependencyService.RegisterSingleton<IAdsService>(new AdsService(this));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                ShowDialog($"ALERT {args.Title}: {args.Message}", new[] { args.Accept, args.Cancel }.Where(x => x != null).ToArray(), answer => args.SetResult(answer == args.Accept)));

            _mainThread = new Thread(MainLoop) { IsBackground = true, Name = "main" };
            _mainThread.Start();
            Invoke(() =>
            {
                _app = new App();
                _app.NavigationProxy.Inner = _navigation;
                _app.MainPage.IsPlatformEnabled = true;
                _app.SendStart();
                _app.MainPage.SendAppearing();
                return true;
            });
            new Thread(PollPushes) { IsBackground = true, Name = "push" }.Start();
            // The phone is up once the app shows its first screen.
            var until = DateTime.Now.AddSeconds(30);
            while (Invoke(() => ContactTransfer2.ViewModels.MainPageVM.Singleton?.CurrentViewVM == null) && DateTime.Now < until)
                Thread.Sleep(100);
        }

        public void Quit()
        {
            Stopped = true;
            foreach (var timer in _timers.Keys)
                timer.Dispose();
            _queue.CompleteAdding();
        }

        public void Print(string text)
        {
            lock (Output)
                Output.WriteLine(text);
        }

        #region main thread
        class PhoneContext : SynchronizationContext
        {
            readonly Phone _phone;
            public PhoneContext(Phone phone) { _phone = phone; }
            public override void Post(SendOrPostCallback d, object state) => _phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _phone.Invoke(() => { d(state); return true; });
        }

        void MainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new PhoneContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // An exception from an action is printed and the loop takes the next action; on
                // Android an unhandled exception on the main thread ends the app.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Print("[crash] " + e);
                }
                Refresh();
            }
        }

        public void Post(Action action)
        {
            try
            {
                if (!Stopped)
                    _queue.TryAdd(action);
            }
            catch (InvalidOperationException)
            {
                // quit meanwhile
            }
        }

        /// <summary>
        /// Runs on the main thread and waits for the answer.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == _mainThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the phone's main thread does not answer");
            return done.Task.Result;
        }
        #endregion

        #region platform services
        public bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Android reports the system's light or dark theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else if (_timers.TryRemove(timer, out bool _))
                    timer.Dispose();
            }));
            _timers[timer] = true;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new PhoneTicker(this);

        public Assembly[] GetAssemblies() => AssemblyLoadContext.GetLoadContext(typeof(Phone).Assembly).Assemblies.ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// Every named size and element type gives 14 here; on Android the size depends on both.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is not passed on here, unlike the Android platform, so a
        /// cancelled image load still runs to its end.
        /// </summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new Store(PathOf("cache"));

        public void OpenUriAction(Uri uri) => OpenUri(uri);

        public void QuitApplication() => Quit();

        /// <summary>
        /// Every view measures 100 by 40 here, whatever its content and the constraints; Android
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        /// <summary>
        /// An empty dictionary, so the system styles that the Android platform provides, such as
        /// the title and body text styles, are missing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>
        /// The app's private storage (Xamarin.Forms keeps its image cache there).
        /// </summary>
        class Store : IIsolatedStorageFile
        {
            readonly string _root;
            public Store(string root) { _root = root; Directory.CreateDirectory(root); }
            string Full(string path) => Path.Combine(_root, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class PhoneTicker : Ticker
        {
            readonly Phone _phone;
            Timer _timer;
            public PhoneTicker(Phone phone) { _phone = phone; }
            protected override void EnableTimer() => _timer = new Timer(_ => _phone.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => _timer?.Dispose();
        }

        /// <summary>
        /// Modal pages: each pushed page navigates through the phone, as the Android platform does.
        /// </summary>
        class PhoneNavigation : INavigation
        {
            public List<Page> Modals { get; } = new List<Page>();
            public IReadOnlyList<Page> ModalStack => Modals.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
            /// <summary>
            /// The animated flag is ignored and the page appears at once; on Android an animated
            /// push animates the page in.
            /// </summary>
            public Task PushModalAsync(Page modal, bool animated)
            {
                modal.IsPlatformEnabled = true;
                modal.NavigationProxy.Inner = this;
                Modals.Add(modal);
                modal.SendAppearing();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);
            /// <summary>
            /// An empty modal stack gives null here; Xamarin.Forms throws InvalidOperationException
            /// instead.
            /// </summary>
            public Task<Page> PopModalAsync(bool animated)
            {
                var page = Modals.LastOrDefault();
                if (page != null)
                {
                    Modals.Remove(page);
                    page.SendDisappearing();
                }
                return Task.FromResult(page);
            }

            /// <summary>
            /// Non-modal navigation throws NotSupportedException here; the Android platform throws
            /// InvalidOperationException, saying a NavigationPage is needed.
            /// </summary>
            public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
            public Task<Page> PopAsync() => throw new NotSupportedException();
            public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
            public Task PopToRootAsync() => throw new NotSupportedException();
            public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
            public Task PushAsync(Page page) => throw new NotSupportedException();
            public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
            public void RemovePage(Page page) => throw new NotSupportedException();
        }
        #endregion

        #region what the phone does for the app
        void OpenUri(Uri uri)
        {
            lock (Events)
                Events.Add(uri.ToString());
            Print("[open] " + uri);
        }

        public void ShowAd()
        {
            lock (Events)
                Events.Add("[ad]");
            Print("[ad]");
        }

        class Dialog
        {
            public string Text;
            public string[] Buttons;
            public Action<string> Answer;
            public List<(string Name, bool Selected)> Rows;
        }

        void ShowDialog(string text, string[] buttons, Action<string> answer, List<(string, bool)> rows = null)
        {
            Post(() => _dialogs.Add(new Dialog { Text = text, Buttons = buttons, Answer = answer, Rows = rows }));
        }

        public bool HasPermission(string name) => File.Exists(PathOf("permissions")) && File.ReadAllLines(PathOf("permissions")).Contains(name);

        /// <summary>
        /// The permission dialog. Its answer is sent as MainActivity.OnRequestPermissionsResult sends it.
        /// </summary>
        public void AskPermission(string name, int requestCode)
        {
            ShowDialog($"PERMISSION Allow Direct Transfer to access your {name}?", new[] { "Allow", "Deny" }, answer =>
            {
                if (answer == "Allow" && !HasPermission(name))
                    File.AppendAllLines(PathOf("permissions"), new[] { name });
                MessagingCenter.Send(new PermissionMSG { Code = requestCode }, Constants.MSGS.PermissionGranted.ToString());
            });
        }

        /// <summary>
        /// The photo picker: the photos or videos in Pictures/ and its folders (a gallery's albums), all selected at first.
        /// </summary>
        public Task<List<ContactTransfer2.Models.File>> PickFiles(Constants.FileType type)
        {
            string[] extensions = type == Constants.FileType.Photo ? new[] { ".jpg", ".jpeg", ".png", ".gif", ".heic", ".webp" }
                : type == Constants.FileType.Video ? new[] { ".mp4", ".mov", ".3gp", ".mkv", ".webm" } : null;
            var files = Directory.GetFiles(PathOf("Pictures"), "*", SearchOption.AllDirectories).OrderBy(x => x)
                .Where(x => extensions == null || extensions.Contains(Path.GetExtension(x).ToLowerInvariant())).ToList();
            var rows = files.Select(x => (Path.GetRelativePath(PathOf("Pictures"), x), true)).ToList();
            var picked = new TaskCompletionSource<List<ContactTransfer2.Models.File>>();
            ShowDialog($"PICKER {type}s", new[] { "Done", "Cancel" }, answer => picked.SetResult(answer != "Done" ? new List<ContactTransfer2.Models.File>()
                : files.Where((x, i) => rows[i].Item2).Select(x => new ContactTransfer2.Models.File { Path = x, Size = new FileInfo(x).Length, Type = type.ToString() }).ToList()), rows);
            return picked.Task;
        }

        public string PushToken
        {
            get
            {
                if (!File.Exists(PathOf("pushtoken")))
                    File.WriteAllText(PathOf("pushtoken"), Guid.NewGuid().ToString("N"));
                return File.ReadAllText(PathOf("pushtoken")).Trim();
            }
        }

        /// <summary>
        /// What the Android head's push receiver does: StartUpload starts the upload of the current job,
        /// and is dropped when the app holds none (it was started again since the job was made).
        /// </summary>
        void PollPushes()
        {
            var client = new HttpClient { BaseAddress = new Uri((Environment.GetEnvironmentVariable("CVDATA_URL") ?? Constants.CVDataURL).TrimEnd('/') + "/") };
            while (!Stopped)
            {
                try
                {
                    var pushes = JsonConvert.DeserializeObject<List<string>>(client.GetStringAsync("push/" + PushToken).Result);
                    foreach (var push in pushes.Where(x => x == "StartUpload"))
                        Post(() =>
                        {
                            if (ContactTransfer2.ViewModels.BaseVM.Statics.CurrentJob != null)
                                AmazonS3Utils.UploadJob();
                        });
                }
                catch (Exception)
                {
                }
                Thread.Sleep(1000);
            }
        }
        #endregion

        #region the screen
        DateTime _changed = DateTime.Now;

        /// <summary>
        /// Whether the screen has been still for a moment, as a user reads it before acting.
        /// </summary>
        bool Still => DateTime.Now - _changed >= TimeSpan.FromMilliseconds(500);

        Page TopPage => _navigation.Modals.LastOrDefault() ?? _app?.MainPage;

        void Refresh()
        {
            if (Stopped || _app == null)
                return;
            var screen = Render();
            if (screen != Screen)
            {
                Screen = screen;
                _changed = DateTime.Now;
                Print("---------------- screen ----------------\n" + screen);
            }
        }

        string Render()
        {
            var page = TopPage;
            var lines = new List<string>();
            if (page != _app.MainPage)
                lines.Add("== " + page.GetType().Name + " ==");
            var names = Names(page);
            foreach (var e in Visible(page, true))
            {
                var line = Describe(e.Element, e.Enabled, names);
                if (line != null)
                    lines.Add(line);
            }
            foreach (var dialog in _dialogs)
            {
                lines.Add("** " + dialog.Text);
                if (dialog.Rows != null)
                    lines.AddRange(dialog.Rows.Select((x, i) => $"**   {i}: {(x.Selected ? "(x)" : "( )")} {x.Name}"));
                lines.Add("** " + string.Join(" ", dialog.Buttons.Select(x => "[" + x + "]")));
            }
            return string.Join("\n", lines);
        }

        string Describe(Element element, bool enabled, Dictionary<Element, string> names)
        {
            names.TryGetValue(element, out string name);
            string state = enabled ? "" : " (disabled)";
            switch (element)
            {
                case Label label when !string.IsNullOrWhiteSpace(label.Text):
                    return label.Text.Trim() + (label.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "");
                case Entry entry:
                    return $"[entry {name}: \"{entry.Text}\"]";
                case Button button:
                    return $"[{name ?? button.Text}]{state}";
                case ProgressBar progress:
                    return $"[progress {progress.Progress:P0}]";
                case ActivityIndicator busy when busy.IsRunning:
                    return "[busy]";
                case ListView list:
                    int row = 0;
                    return string.Join("\n", Rows(list).Select(x => x.Item == null ? "  " + x.Text : $"  {row++}: {x.Text}"));
                case View view when view.GetType().Name == "CVButton":
                    return "[" + string.Join(" ", new[] { name, view.GetType().GetProperty("Text").GetValue(view) as string }.Where(x => !string.IsNullOrEmpty(x))) + "]" + state;
            }
            return null;
        }

        /// <summary>
        /// The visible elements of the tree, in order, with whether they can be used.
        /// </summary>
        static IEnumerable<(Element Element, bool Enabled)> Visible(Element element, bool enabled, bool inside = false)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    yield break;
                enabled = enabled && visual.IsEnabled;
            }
            yield return (element, enabled);
            if (element is ListView || element.GetType().Name == "CVButton" && !inside)
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var e in Visible(child, enabled))
                    yield return e;
        }

        /// <summary>
        /// The x:Name of each element: the fields of the XAML classes that hold them.
        /// </summary>
        static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            // Only the app's own XAML classes hold x:Name fields; Xamarin.Forms' classes are passed over.
            foreach (var (element, _) in Visible(root, true).Where(x => x.Element.GetType().Assembly != typeof(Element).Assembly))
                foreach (var field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(element) is Element named && !names.ContainsKey(named))
                        names[named] = field.Name;
            return names;
        }

        /// <summary>
        /// The rows of a list as its templates show them: group headers, then each item's texts and pictures.
        /// </summary>
        static List<(object Item, string Text)> Rows(ListView list)
        {
            var rows = new List<(object, string)>();
            if (list.ItemsSource == null)
                return rows;
            foreach (var entry in list.ItemsSource)
            {
                if (list.IsGroupingEnabled)
                {
                    rows.Add((null, "-- " + Cell(list.GroupHeaderTemplate, entry)));
                    foreach (var item in (System.Collections.IEnumerable)entry)
                        rows.Add((item, Cell(list.ItemTemplate, item)));
                }
                else
                    rows.Add((entry, Cell(list.ItemTemplate, entry)));
            }
            return rows;
        }

        static string Cell(DataTemplate template, object item)
        {
            if (!(template?.CreateContent() is ViewCell cell))
                return item?.ToString();
            cell.BindingContext = item;
            var parts = new List<string>();
            foreach (var (element, _) in Visible(cell.View, true))
            {
                if (element is Label label && !string.IsNullOrWhiteSpace(label.Text))
                    parts.Add(label.Text.Trim());
                else if (element is Image image && image.Source is UriImageSource uri)
                    parts.Add("<" + uri.Uri.ToString().Split('.').Reverse().Skip(1).First() + ">");
            }
            return string.Join(" ", parts);
        }
        #endregion

        #region commands
        /// <summary>
        /// Runs a command, waiting (up to WaitSeconds) until what it names is on the screen and enabled.
        /// </summary>
        public void Run(string command)
        {
            Print("> " + command);
            var parts = command.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "tap": Until(() => Tap(arg), "nothing to tap named " + arg); break;
                case "type":
                    var typed = arg.Split(new[] { ' ' }, 2);
                    Until(() => Type(typed[0], typed.Length > 1 ? typed[1] : ""), "no entry " + typed[0]);
                    break;
                case "pick": Until(() => Pick(int.Parse(arg)), "no row " + arg); break;
                case "answer": Until(() => Answer(arg), "no dialog with " + arg); break;
                case "sleep": Invoke(() => { _app.SendSleep(); return true; }); break;
                case "resume": Invoke(() => { _app.SendResume(); return true; }); break;
                case "quit": Quit(); break;
                default: throw new ArgumentException("unknown command: " + command);
            }
        }

        void Until(Func<bool> action, string failure)
        {
            var until = DateTime.Now.AddSeconds(WaitSeconds);
            // Like a user, it reads the screen before acting: it acts once the screen has been still for a moment.
            while (!Still || !Invoke(action))
            {
                if (DateTime.Now > until)
                    throw new InvalidOperationException(failure + "\n" + Screen);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Waits (up to WaitSeconds) until the main thread has nothing queued and the screen has been
        /// still for a moment, so that what the last command started is done before anything is read.
        /// </summary>
        public void Settle()
        {
            var until = DateTime.Now.AddSeconds(WaitSeconds);
            while ((!Still || Invoke(() => _queue.Count) > 0) && DateTime.Now < until)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Waits until the screen shows the text; Screen is then up to date.
        /// </summary>
        public bool WaitFor(string text, int seconds)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!Invoke(() => { Refresh(); return Screen; }).Contains(text))
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        bool Tap(string name)
        {
            if (_dialogs.Any())
                return false;
            var page = TopPage;
            var names = Names(page);
            var visible = Visible(page, true).ToList();
            foreach (var (element, enabled) in visible)
            {
                names.TryGetValue(element, out string elementName);
                bool named = string.Equals(elementName, name, StringComparison.OrdinalIgnoreCase);
                if (element is Button button && named)
                    return enabled && Click(button);
                if (element is View view && view.GetType().Name == "CVButton"
                    && (named || string.Equals(view.GetType().GetProperty("Text").GetValue(view) as string, name, StringComparison.OrdinalIgnoreCase)))
                {
                    // The button's own Button is blocked for a moment after each tap; a tap then waits.
                    var inner = Visible(view, true, true).LastOrDefault(x => x.Element is Button);
                    return enabled && inner.Enabled && Click((Button)inner.Element);
                }
                if (element is Label label && (named || string.Equals(label.Text?.Trim(), name, StringComparison.OrdinalIgnoreCase)))
                {
                    var tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        if (enabled)
                            tap.SendTapped(label);
                        return enabled;
                    }
                    // A label drawn on a button: the button in the same cell takes the tap.
                    var under = visible.FirstOrDefault(x => x.Element is Button b && b.Parent == label.Parent && Covers(b, label));
                    if (under.Element != null)
                        return under.Enabled && Click((Button)under.Element);
                }
            }
            return false;
        }

        static bool Covers(BindableObject button, BindableObject label)
        {
            int row = Grid.GetRow(label), column = Grid.GetColumn(label);
            return row >= Grid.GetRow(button) && row < Grid.GetRow(button) + Grid.GetRowSpan(button)
                && column >= Grid.GetColumn(button) && column < Grid.GetColumn(button) + Grid.GetColumnSpan(button);
        }

        static bool Click(Button button)
        {
            if (button == null)
                return false;
            button.SendClicked();
            return true;
        }

        bool Type(string name, string text)
        {
            var names = Names(TopPage);
            var entry = Visible(TopPage, true).Where(x => x.Enabled).Select(x => x.Element).OfType<Entry>()
                .FirstOrDefault(x => names.TryGetValue(x, out string n) && n == name || x.Placeholder == name);
            if (entry == null || _dialogs.Any())
                return false;
            entry.Text = text;
            return true;
        }

        bool Pick(int row)
        {
            var picker = _dialogs.LastOrDefault(x => x.Rows != null);
            if (picker != null)
            {
                if (row >= picker.Rows.Count)
                    return false;
                picker.Rows[row] = (picker.Rows[row].Name, !picker.Rows[row].Selected);
                return true;
            }
            var list = Visible(TopPage, true).Where(x => x.Enabled).Select(x => x.Element).OfType<ListView>().FirstOrDefault();
            var items = list == null ? new List<object>() : Rows(list).Where(x => x.Item != null).Select(x => x.Item).ToList();
            if (_dialogs.Any() || row >= items.Count)
                return false;
            list.SelectedItem = items[row];
            return true;
        }

        bool Answer(string text)
        {
            var dialog = _dialogs.LastOrDefault();
            var button = dialog?.Buttons.FirstOrDefault(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
            if (button == null)
                return false;
            _dialogs.Remove(dialog);
            dialog.Answer(button);
            return true;
        }
        #endregion
    }
}
