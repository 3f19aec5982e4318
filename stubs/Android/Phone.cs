// Part of the Android stand-in: the phone and its screen. It launches the app's MainLauncher activity as
// Android does, runs the app on one main thread, shows the current page as text and takes typed commands.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using FormsApplication = Xamarin.Forms.Application;

namespace Android
{
    public static class Phone
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Looper looper = new Looper();
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        static List<VisualElement> shown = new List<VisualElement>();
        static (Activity Activity, int RequestCode)? chooser;
        static FormsApplication app;
        static Page shownTop, shownTab;
        static Thread mainThread;
        static int operations;

        internal static bool OnMainThread => Thread.CurrentThread == mainThread;

        internal static void Post(Action action) => queue.Add(action);

        internal static void ShowToast(string text) => Console.WriteLine("Toast: " + text);

        internal static void Show(FormsApplication application)
        {
            app = application;
            // Alerts are kept in a list and answered with the answer command, while the platform
            // shows them as dialogs.
            MessagingCenter.Subscribe<Page, AlertArguments>(looper, Page.AlertSignalName, (page, alert) =>
            {
                alerts.Add(alert);
                Console.WriteLine("Alert: " + Describe(alert));
            });
        }

        internal static void OpenChooser(Activity activity, Intent intent, int requestCode)
        {
            chooser = (activity, requestCode);
            // This only records who asked and prints the chooser, while Android opens a picker app
            // and later calls OnActivityResult with its result.
            Console.WriteLine($"Chooser: {intent.Title} ({intent.Type})");
        }

        // The main thread's loop: continuations and BeginInvokeOnMainThread come here, and async void
        // handlers report when they start and finish.
        class Looper : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (OnMainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                queue.Add(() => { d(state); done.Set(); });
                done.Wait();
            }

            public override void OperationStarted() => Interlocked.Increment(ref operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public override SynchronizationContext CreateCopy() => this;
        }

        public static void Launch(Assembly assembly)
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(looper);
            // The first type whose Activity attribute sets MainLauncher is started, while Android
            // starts the launcher activity named in the manifest.
            var type = assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            Android.App.Application.Context = activity;
            // The bundle is null, as Android passes it on a fresh launch with no saved state.
            Run(() => activity.Create(null));
            // Each typed line stands in for touches; after each one the queue is drained and the
            // screen is redrawn as text, until quit or the end of input.
            for (string line = ""; line != null && line != "quit"; line = Console.ReadLine()?.Trim())
            {
                if (line.Length > 0)
                    Run(() => Command(line));
                Settle();
                Draw();
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }

        // Runs the queue until every handler has finished, or waits on an alert or the chooser.
        static void Settle()
        {
            // Android's looper runs for the app's whole life, but this one drains the queue only
            // between commands. It returns once the async void handlers still running are no more
            // than the open alerts plus the chooser, or after 60 seconds.
            for (var deadline = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < deadline;)
            {
                Render();
                if (queue.TryTake(out var action, 20))
                    Run(action);
                else if (operations <= alerts.Count + (chooser == null ? 0 : 1))
                    return;
            }
            Console.WriteLine("! the app is still busy");
        }

        // What the platform's renderers do: pages on screen are platform-enabled, and a page that comes
        // into view or goes out of it gets Appearing or Disappearing.
        static void Render()
        {
            if (app?.MainPage == null)
                return;
            var main = app.MainPage;
            var modals = main.Navigation.ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : main;
            var tab = (main as TabbedPage)?.CurrentPage;
            Enable(main);
            foreach (var modal in modals)
                Enable(modal);
            if (top != shownTop)
            {
                if (shownTop != null)
                    ((IPageController)shownTop).SendDisappearing();
                shownTop = top;
                shownTab = tab;
                ((IPageController)top).SendAppearing();
            }
            else if (tab != shownTab)
            {
                if (top == main && shownTab != null)
                    ((IPageController)shownTab).SendDisappearing();
                shownTab = tab;
                if (top == main && tab != null)
                    ((IPageController)tab).SendAppearing();
            }
        }

        static void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        static Page Shown()
        {
            var modals = app.MainPage.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>
        /// The page is written to the console as numbered lines, and the commands use those numbers
        /// to refer to elements.
        /// </summary>
        static void Draw()
        {
            Console.WriteLine();
            if (app.MainPage is TabbedPage tabs)
                Console.WriteLine("Tabs: " + string.Join("  ", tabs.Children.Select(t => t == tabs.CurrentPage ? $"[{t.Title}]" : t.Title)));
            var page = Shown();
            Console.WriteLine((app.MainPage.Navigation.ModalStack.Count > 0 ? "Modal: " : "Title: ") + page.Title);
            if (page.ToolbarItems.Count > 0)
                Console.WriteLine("Toolbar: " + string.Join("  ", page.ToolbarItems.Select(t => $"[{t.Text}]" + (t.IsEnabled ? "" : " (disabled)"))));
            shown = Visible(page).ToList();
            for (int i = 0; i < shown.Count; i++)
                Console.WriteLine($"{i + 1}. {Describe(shown[i])}");
            foreach (var alert in alerts)
                Console.WriteLine("Alert: " + Describe(alert));
            if (chooser != null)
                Console.WriteLine("Chooser: open (pick PATH, or pick to cancel)");
            Console.Write("> ");
        }

        static IEnumerable<VisualElement> Visible(Element parent)
        {
            foreach (var element in ((IElementController)parent).LogicalChildren.OfType<VisualElement>().Where(e => e.IsVisible))
            {
                // Only these kinds, running indicators and views with a registered renderer are
                // listed; any other visual element is treated as a layout and replaced by its
                // visible children.
                if (element is Label || element is InputView || element is Button || element is Switch || element is Picker
                    || element is ListView || element is Image || Registrar.Registered.GetHandlerType(element.GetType()) != null)
                    yield return element;
                else if (element is ActivityIndicator indicator)
                {
                    if (indicator.IsRunning)
                        yield return element;
                }
                else
                    foreach (var child in Visible(element))
                        yield return child;
            }
        }

        static string Describe(AlertArguments alert) =>
            $"{alert.Title}: {alert.Message} [{string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]";

        static string Describe(VisualElement element)
        {
            var tap = Tapper(element) != null ? " (tap)" : "";
            var disabled = element.IsEnabled ? "" : " (disabled)";
            switch (element)
            {
                case Label label:
                    return $"Label: {label.Text}{tap}";
                case Entry entry:
                    var text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    return $"Entry \"{entry.Placeholder}\": {text}{disabled}";
                case Editor editor:
                    return $"Editor: {editor.Text}{disabled}";
                case Button button:
                    return $"Button: {button.Text}{disabled}";
                case Switch toggle:
                    return $"Switch: {(toggle.IsToggled ? "on" : "off")}{disabled}";
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "";
                    return $"Picker \"{picker.Title}\": {selected}" + string.Concat(picker.Items.Select(r => "\n   - " + r));
                case ListView list:
                    return "ListView" + (list.IsRefreshing ? " (refreshing)" : "") + string.Concat(Rows(list).Select(r => "\n   - " + string.Join(" | ", r)));
                case Image image:
                    var source = image.Source switch
                    {
                        FileImageSource file => file.File,
                        UriImageSource uri => uri.Uri.ToString(),
                        StreamImageSource _ => "a picture from a stream",
                        _ => "none"
                    };
                    return $"Image: {source}{tap}";
                case ActivityIndicator _:
                    return "ActivityIndicator: running";
                default:
                    // The registered renderer is created once for each element and kept; its
                    // native view is printed as text rather than added to a screen.
                    if (!renderers.TryGetValue(element, out var renderer))
                    {
                        renderer = (IVisualElementRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(element.GetType()));
                        renderer.SetElement(element);
                        renderers[element] = renderer;
                    }
                    return $"{element.GetType().Name}, drawn by {renderer.GetType().Name}: {renderer.View}";
            }
        }

        static TapGestureRecognizer Tapper(VisualElement element) =>
            (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static List<List<string>> Rows(ListView list) =>
            (list.ItemsSource ?? new object[0]).Cast<object>().Select(item =>
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                return Visible(cell.View).OfType<Label>().Select(l => l.Text).ToList();
            }).ToList();

        static void Command(string line)
        {
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).Trim();
            if (alerts.Count > 0 && verb != "answer")
                throw new InvalidOperationException("an alert is open: answer it first");
            if (chooser != null && verb != "pick")
                throw new InvalidOperationException("the chooser is open: pick PATH, or pick to cancel");
            switch (verb)
            {
                case "tab":
                    var tabs = (TabbedPage)app.MainPage;
                    tabs.CurrentPage = tabs.Children.FirstOrDefault(t => Same(t.Title, rest)) ?? throw new InvalidOperationException("no such tab");
                    break;
                case "tap":
                    var element = Find(rest);
                    if (!element.IsEnabled)
                        throw new InvalidOperationException("it is disabled");
                    if (element is Button button)
                        ((IButtonController)button).SendClicked();
                    else
                        (Tapper(element) ?? throw new InvalidOperationException("nothing happens")).SendTapped((View)element);
                    break;
                case "type":
                    var (reference, text) = Split(rest);
                    var input = Find(reference) as InputView ?? throw new InvalidOperationException("that is not an entry");
                    if (!input.IsEnabled)
                        throw new InvalidOperationException("it is disabled");
                    // Text is set in one step, so TextChanged fires once rather than once per
                    // keystroke.
                    input.Text = text;
                    break;
                case "toggle":
                    var toggle = Find(rest) as Switch ?? throw new InvalidOperationException("that is not a switch");
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "choose":
                    var (list, row) = Split(rest);
                    Choose(Find(list), row);
                    break;
                case "refresh":
                    ((IListViewController)(Find(rest.Length > 0 ? rest : "ListView") as ListView
                        ?? throw new InvalidOperationException("that is not a list"))).SendRefreshing();
                    break;
                case "tool":
                    var item = Shown().ToolbarItems.FirstOrDefault(t => Same(t.Text, rest)) ?? throw new InvalidOperationException("no such toolbar item");
                    ((IMenuItemController)item).Activate();
                    break;
                case "answer":
                    var alert = alerts.FirstOrDefault() ?? throw new InvalidOperationException("no alert is open");
                    if (!Same(rest, alert.Accept) && !Same(rest, alert.Cancel))
                        throw new InvalidOperationException("answer " + string.Join(" or ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
                    alerts.Remove(alert);
                    alert.SetResult(Same(rest, alert.Accept));
                    break;
                case "pick":
                    var (activity, requestCode) = chooser ?? throw new InvalidOperationException("no chooser is open");
                    chooser = null;
                    // The path becomes a file URI, while Android's gallery picker usually returns
                    // a content URI.
                    var data = rest.Length > 0 ? new Intent { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(rest)).AbsoluteUri) } : null;
                    activity.DeliverResult(requestCode, data != null ? Result.Ok : Result.Canceled, data);
                    break;
                case "back":
                    if (app.MainPage.Navigation.ModalStack.Count == 0)
                        throw new InvalidOperationException("no modal page is open");
                    app.MainPage.Navigation.PopModalAsync();
                    break;
                default:
                    throw new InvalidOperationException("commands: tab, tap, type, toggle, choose, refresh, tool, answer, pick, back, quit");
            }
        }

        static void Choose(VisualElement element, string row)
        {
            bool Is(int index, IEnumerable<string> texts) => int.TryParse(row, out var n) ? n == index + 1 : texts.Any(t => Same(t, row));
            if (element is Picker picker)
                picker.SelectedIndex = Enumerable.Range(0, picker.Items.Count).First(i => Is(i, new[] { picker.Items[i] }));
            else if (element is ListView list)
            {
                var rows = Rows(list);
                list.SelectedItem = list.ItemsSource.Cast<object>().Where((item, i) => Is(i, rows[i])).First();
            }
            else
                throw new InvalidOperationException("that is not a picker or a list");
        }

        static (string Reference, string Remainder) Split(string text)
        {
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                return (text.Substring(0, end + 1), text.Substring(end + 1).Trim());
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }

        // An element by its number on the screen, by its text or placeholder (quoted, it is always text), or by its kind.
        static VisualElement Find(string reference)
        {
            if (!reference.StartsWith("\"") && int.TryParse(reference, out var number))
                return number >= 1 && number <= shown.Count ? shown[number - 1] : throw new InvalidOperationException("no element " + number);
            reference = reference.Trim('"');
            return Visible(Shown()).FirstOrDefault(e => Texts(e).Any(t => Same(t, reference)))
                ?? throw new InvalidOperationException($"nothing on the screen reads \"{reference}\"");
        }

        static IEnumerable<string> Texts(VisualElement element) => new[]
        {
            (element as Label)?.Text, (element as Button)?.Text, (element as Entry)?.Placeholder,
            (element as Editor)?.Placeholder, (element as Picker)?.Title, element.GetType().Name
        };

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
