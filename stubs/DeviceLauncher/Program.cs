// Stand-in for the phone's launcher and screen. Starts the activity marked MainLauncher in eduReader.Droid
// and shows the top activity as text: a Forms page as its title, toolbar items and visible elements, each
// with a number (an image that nothing taps as a plain line, its source); a native activity as its views.
// Commands, one a line on standard input:
//   tap N | type N TEXT | toggle N | pick N INDEX | slide N VALUE | refresh N | hold N | back | menu
//   swipe left|right | answer BUTTON | wait SECONDS | waitfor TEXT | show | quit
// Options: --data DIR (the app's data folder: Personal, $HOME) and --network off.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace DeviceLauncher
{
    class Item
    {
        public Action Tap, Toggle, Refresh, Hold;
        public Action<string> Type;
        public Action<int> Pick;
        public Action<double> Slide;
    }

    static class Program
    {
        static readonly List<Item> items = new List<Item>();
        static readonly System.Text.StringBuilder screen = new System.Text.StringBuilder();
        static readonly HashSet<Page> appeared = new HashSet<Page>();
        static readonly Dictionary<Xamarin.Forms.WebView, WebViewRenderer> renderers = new Dictionary<Xamarin.Forms.WebView, WebViewRenderer>();
        static readonly HashSet<Xamarin.Forms.WebView> seen = new HashSet<Xamarin.Forms.WebView>();
        // A row's context actions, shown by hold; any command but answer closes them.
        const string ContextMenu = "actions: ";

        static void Main(string[] args)
        {
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                {
                    // .NET takes SpecialFolder.Personal from XDG_DOCUMENTS_DIR, else $HOME/Documents.
                    Environment.SetEnvironmentVariable("HOME", System.IO.Path.GetFullPath(args[i + 1]));
                    Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", System.IO.Path.GetFullPath(args[i + 1]));
                }
                else if (args[i] == "--network")
                    Environment.SetEnvironmentVariable("EDUREADER_NETWORK", args[i + 1]);
            }
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            var launcher = typeof(eduReader.Droid.MainActivity).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, launcher));

            var lines = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            Print(Settle());
            while (!lines.IsCompleted)
            {
                if (!lines.TryTake(out var line, 100))
                {
                    Frame();
                    continue;
                }
                Run(line.Trim());
            }
            Environment.Exit(0);
        }

        static void Run(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return;
            Phone.Show("> " + line);
            var rest = line.Substring(parts[0].Length).Trim();
            if (parts[0] != "answer")
                lock (Phone.Dialogs)
                    Phone.Dialogs.RemoveAll(d => d.Text.StartsWith(ContextMenu));
            var item = parts.Length > 1 && int.TryParse(parts[1], out var n) && n >= 1 && n <= items.Count ? items[n - 1] : null;
            var arg = parts.Length > 2 ? parts[2] : "";
            Action action;
            switch (parts[0])
            {
                case "tap": action = item?.Tap; break;
                case "toggle": action = item?.Toggle; break;
                case "refresh": action = item?.Refresh; break;
                case "hold": action = item?.Hold; break;
                case "type": action = item?.Type == null ? null : () => item.Type(arg); break;
                case "pick": action = item?.Pick == null ? null : () => item.Pick(int.Parse(arg)); break;
                case "slide": action = item?.Slide == null ? null : () => item.Slide(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "back": action = () => Phone.Activities.LastOrDefault()?.OnBackPressed(); break;
                case "menu": action = Menu(); break;
                case "swipe": action = Swipe(rest); break;
                case "answer": action = Answer(rest); break;
                case "show": Print(Frame()); return;
                case "quit": Environment.Exit(0); return;
                case "wait":
                    var end = DateTime.Now.AddSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                    while (DateTime.Now < end)
                    {
                        Frame();
                        Thread.Sleep(100);
                    }
                    Print(Settle());
                    return;
                case "waitfor":
                    var printed = Phone.Lines.Count;
                    var until = DateTime.Now.AddSeconds(60);
                    while (!Frame().Contains(rest) && !Printed(printed).Contains(rest) && DateTime.Now < until)
                        Thread.Sleep(100);
                    if (DateTime.Now >= until)
                        Phone.Show("[waitfor timed out] " + rest);
                    Print(Settle());
                    return;
                default: action = null; break;
            }
            if (action == null)
            {
                Phone.Show("[cannot] " + line);
                return;
            }
            OnMain(() => { action(); return 0; });
            Print(Settle());
        }

        static Action Menu()
        {
            var flyout = FormsPages().OfType<FlyoutPage>().LastOrDefault();
            return flyout == null ? null : () => flyout.IsPresented = !flyout.IsPresented;
        }

        // A swipe on the carousel in front: left shows its next page, right its previous; nothing past either end.
        static Action Swipe(string direction)
        {
            var carousel = OnMain(() => Shown(false).OfType<CarouselPage>().LastOrDefault());
            var step = direction == "left" ? 1 : direction == "right" ? -1 : 0;
            if (carousel == null || step == 0)
                return null;
            return () =>
            {
                var index = carousel.Children.IndexOf(carousel.CurrentPage) + step;
                if (index >= 0 && index < carousel.Children.Count)
                    carousel.CurrentPage = carousel.Children[index];
            };
        }

        static Action Answer(string button)
        {
            Phone.Dialog dialog;
            lock (Phone.Dialogs)
                dialog = Phone.Dialogs.LastOrDefault(d => d.Buttons.Contains(button, StringComparer.OrdinalIgnoreCase));
            if (dialog == null)
                return null;
            return () =>
            {
                lock (Phone.Dialogs)
                    Phone.Dialogs.Remove(dialog);
                dialog.Answer(dialog.Buttons.First(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)));
            };
        }

        static void Print(string text) => Phone.Show(text);

        static string Printed(int from)
        {
            lock (Phone.Dialogs)
                return string.Join("\n", Phone.Lines.Skip(from));
        }

        // Frames until the screen has stayed the same for half a second (5 s at most).
        static string Settle()
        {
            var text = Frame();
            var stable = 0;
            for (var i = 0; i < 50 && stable < 5; i++)
            {
                Thread.Sleep(100);
                var next = Frame();
                stable = next == text ? stable + 1 : 0;
                text = next;
            }
            return text;
        }

        static T OnMain<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            new Handler(Looper.MainLooper).Post(() => done.SetResult(func()));
            if (!done.Task.Wait(TimeSpan.FromSeconds(30)))
                Phone.Show("[main thread busy]");
            return done.Task.Result;
        }

        static string Frame()
        {
            var text = OnMain(Build);
            if (text == null)
            {
                Phone.Show("[app closed]");
                Environment.Exit(0);
            }
            return text;
        }

        static IEnumerable<Page> FormsPages() => OnMain(() => Shown(true).ToList());

        // The pages shown, outermost first: the top modal page or the main page, then down the containers.
        // With all, a flyout page's flyout and detail both; else the one in front.
        static IEnumerable<Page> Shown(bool all)
        {
            var app = (Phone.Activities.LastOrDefault() as FormsAppCompatActivity)?.FormsApplication;
            var page = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (page != null)
            {
                yield return page;
                if (page is FlyoutPage flyout && all)
                    yield return flyout.Flyout;
                page = page is NavigationPage navigation ? navigation.CurrentPage
                    : page is FlyoutPage f ? (f.IsPresented && !all ? f.Flyout : f.Detail)
                    : page is TabbedPage tabbed ? tabbed.CurrentPage
                    : page is CarouselPage carousel ? carousel.CurrentPage : null;
            }
        }

        static string Build()
        {
            items.Clear();
            screen.Clear();
            seen.Clear();
            var activity = Phone.Activities.LastOrDefault();
            if (activity == null)
                return null;
            var live = Shown(true).ToList();
            foreach (var page in live)
                page.IsPlatformEnabled = true;
            // A native activity in front leaves the pages behind it as they were.
            foreach (var page in live.Count == 0 ? new List<Page>() : appeared.Except(live).ToList())
            {
                appeared.Remove(page);
                page.SendDisappearing();
            }
            foreach (var page in live.Where(appeared.Add).ToList())
            {
                page.SendAppearing();
                // The phone sizes a page to its screen, and a picker's renderer opens its choices when it is focused.
                page.Layout(new Rectangle(0, 0, 360, 640));
                HookPickers(page);
                // The phone hides the page below while a push runs, so the page sees it disappear before the push returns.
                if (page is NavigationPage navigation && stacks.Add(navigation))
                    navigation.Pushed += (sender, e) =>
                    {
                        var below = navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault();
                        if (below != null && appeared.Remove(below))
                            below.SendDisappearing();
                    };
            }
            var shown = Shown(false).ToList();
            if (shown.Count > 0)
            {
                screen.AppendLine("=== " + shown.Last().Title + " ===");
                foreach (var toolbarItem in shown.SelectMany(p => p.ToolbarItems))
                    Add("toolbar: " + toolbarItem.Text + (toolbarItem.IsEnabled ? "" : " (disabled)"), new Item { Tap = ((IMenuItemController)toolbarItem).Activate });
                Walk(shown.Last(), false);
            }
            else
            {
                screen.AppendLine("=== " + (activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? activity.GetType().Name) + " ===");
                if (activity.ContentView != null)
                    WalkView(activity.ContentView);
            }
            foreach (var gone in renderers.Keys.Except(seen).Where(web => !Covered(web)).ToList())
            {
                renderers[gone].DispatchDetachedFromWindow();
                renderers.Remove(gone);
            }
            lock (Phone.Dialogs)
                foreach (var dialog in Phone.Dialogs)
                    screen.AppendLine($"dialog: {dialog.Text} [{string.Join("|", dialog.Buttons)}]");
            return screen.ToString();
        }

        // On a phone a page under a pushed page stays in its window, hidden: its web view is not detached.
        static bool Covered(Element element)
        {
            var covered = false;
            for (; element.Parent != null; element = element.Parent)
                covered |= element.Parent is NavigationPage navigation && element != navigation.CurrentPage
                    && navigation.Navigation.NavigationStack.Contains(element);
            return covered && element is Xamarin.Forms.Application;
        }

        static readonly HashSet<Picker> pickers = new HashSet<Picker>();
        static readonly HashSet<NavigationPage> stacks = new HashSet<NavigationPage>();

        static void HookPickers(Element element)
        {
            if (element is Picker picker && pickers.Add(picker))
                picker.FocusChangeRequested += (sender, e) =>
                {
                    e.Result = e.Focus;
                    if (e.Focus)
                        Phone.Ask(picker.Title ?? "", picker.Items.ToArray(), answer => picker.SelectedIndex = picker.Items.IndexOf(answer));
                };
            foreach (var child in ((IElementController)element).LogicalChildren)
                HookPickers(child);
        }

        static void Add(string text, Item item = null)
        {
            items.Add(item ?? new Item());
            screen.AppendLine($"[{items.Count}] {text}");
        }

        // Every visible element; inside a list row or a tappable layout, the texts belong to the row and
        // only what can be operated gets its own number.
        static void Walk(Element element, bool inRow)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var tap = Tapper(element as View);
            switch (element)
            {
                case Label label when !inRow || tap != null:
                    Add("label: " + (label.Text ?? label.FormattedText?.ToString()), new Item { Tap = tap });
                    return;
                case Xamarin.Forms.Button button:
                    Add("button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"), new Item { Tap = ((IButtonController)button).SendClicked });
                    return;
                case Entry entry:
                    // A phone's keyboard changes the text one key at a time and raises Completed
                    // only on the return key, whereas type here sets the whole text in one
                    // assignment and raises the completion at once, so handlers see a single text
                    // change.
                    Add($"entry: {entry.Text} ({entry.Placeholder})", new Item { Type = t => { entry.Text = t; entry.SendCompleted(); } });
                    return;
                case Editor editor:
                    Add($"editor: {editor.Text}", new Item { Type = t => { editor.Text = t; editor.SendCompleted(); } });
                    return;
                case SearchBar search:
                    Add($"search: {search.Text} ({search.Placeholder})", new Item { Type = t => { search.Text = t; ((ISearchBarController)search).OnSearchButtonPressed(); } });
                    return;
                case Switch toggle:
                    Add("switch: " + (toggle.IsToggled ? "on" : "off"), new Item { Toggle = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case CheckBox check:
                    Add("checkbox: " + (check.IsChecked ? "on" : "off"), new Item { Toggle = () => check.IsChecked = !check.IsChecked });
                    return;
                case Picker picker:
                    // Pick sets SelectedIndex directly without showing the choices. On a phone the
                    // choices appear only when the picker is focused, which the focus hook handles
                    // with a dialog.
                    Add($"picker: {picker.Title} = {picker.SelectedItem} [{string.Join("|", picker.Items)}]", new Item { Pick = i => picker.SelectedIndex = i });
                    return;
                case Slider slider:
                    Add($"slider: {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})", new Item { Slide = v => slider.Value = v });
                    return;
                case Stepper stepper:
                    Add($"stepper: {stepper.Value:0.##}", new Item { Slide = v => stepper.Value = v });
                    return;
                case Image image when !inRow && tap == null:
                    screen.AppendLine("image: " + ImageOf(image));
                    return;
                case ProgressBar progress when !inRow:
                    Add($"progress: {progress.Progress:0.##}");
                    return;
                case ActivityIndicator busy when !inRow:
                    if (busy.IsRunning)
                        Add("busy");
                    return;
                case Xamarin.Forms.WebView web:
                    seen.Add(web);
                    if (!renderers.TryGetValue(web, out var renderer))
                    {
                        var type = Registrar.Registered.GetHandlerType(web.GetType()) ?? typeof(WebViewRenderer);
                        renderers[web] = renderer = (WebViewRenderer)Activator.CreateInstance(type);
                        renderer.SetElement(web);
                    }
                    // Type on a web view loads the text as the view's address. On a phone, typing
                    // goes into the page's focused field instead.
                    Add("web: " + renderer.Control?.Url, new Item { Type = renderer.Control.LoadUrl });
                    return;
                case ListView list:
                    Rows(list);
                    return;
                case TableView table:
                    var sections = table.Root.ToList();
                    for (var s = 0; s < sections.Count; s++)
                    {
                        if (!string.IsNullOrEmpty(sections[s].Title))
                            Add("section: " + sections[s].Title);
                        for (var r = 0; r < sections[s].Count; r++)
                        {
                            int section = s, row = r;
                            Row(sections[s][r], () => ((ITableViewController)table).Model.RowSelected(section, row));
                        }
                    }
                    return;
            }
            if (tap != null)
                Add("tap: " + (Texts(element) is var text && text != "" ? text : "image " + ImageOf(element)), new Item { Tap = tap });
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, inRow || tap != null);
        }

        static Action Tapper(View view)
        {
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            // Tap raises every tap recognizer of the view once, whatever number of taps a
            // recognizer requires. On a phone, a recognizer fires only after that many taps.
            return taps == null || taps.Count == 0 ? null : (Action)(() => taps.ForEach(t => t.SendTapped(view)));
        }

        static string Texts(Element element) =>
            element is VisualElement visual && !visual.IsVisible ? ""
            : element is Label label ? label.Text ?? label.FormattedText?.ToString()
            : string.Join(" | ", ((IElementController)element).LogicalChildren.Select(Texts).Where(t => !string.IsNullOrEmpty(t)));

        static string ImageOf(Element element) =>
            element is Image image ? (image.Source as FileImageSource)?.File ?? (image.Source as UriImageSource)?.Uri?.ToString()
            : ((IElementController)element).LogicalChildren.Select(ImageOf).FirstOrDefault(i => i != null);

        static void Rows(ListView list)
        {
            var controller = (IListViewController)list;
            if (list.IsPullToRefreshEnabled)
                Add("list" + (list.IsRefreshing ? " (refreshing)" : " (pull to refresh)"), new Item { Refresh = list.BeginRefresh });
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, false);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    Add("group: " + CellText(group.HeaderContent));
                    for (var i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        Row(cell, () => controller.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (var i = 0; i < rows.Count; i++)
                {
                    var index = i;
                    var cell = rows[i];
                    Row(cell, () => controller.NotifyRowTapped(index, cell));
                }
            }
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, false);
        }

        static string CellText(Cell cell) =>
            cell is TextCell text ? text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " - " + text.Detail)
            : cell is SwitchCell toggle ? $"{toggle.Text}: {(toggle.On ? "on" : "off")}"
            : cell is EntryCell entry ? $"{entry.Label}: {entry.Text}"
            : cell is ViewCell view && view.View != null ? Texts(view.View) : "";

        static void Row(Cell cell, Action tap)
        {
            var item = new Item { Tap = tap };
            if (cell is SwitchCell toggle)
                item.Toggle = () => toggle.On = !toggle.On;
            if (cell is EntryCell entry)
                item.Type = t => { entry.Text = t; entry.SendCompleted(); };
            if (cell.ContextActions.Count > 0)
                item.Hold = () => Phone.Ask(ContextMenu + CellText(cell), cell.ContextActions.Select(a => a.Text).ToArray(),
                    answer => ((IMenuItemController)cell.ContextActions.First(a => a.Text == answer)).Activate());
            Add("row: " + CellText(cell), item);
            if (cell is ViewCell viewCell && viewCell.View != null)
                Walk(viewCell.View, true);
        }

        static void WalkView(AView view)
        {
            switch (view)
            {
                case Android.Widget.VideoView video:
                    Add("video: " + video.VideoPath + (video.IsPlaying ? " (playing)" : ""));
                    if (video.MediaController != null)
                        WalkView(video.MediaController);
                    return;
                case Android.Widget.Button button:
                    Add("button: " + button.Text, new Item { Tap = () => button.PerformClick() });
                    return;
                case Android.Widget.TextView text:
                    Add("text: " + text.Text);
                    return;
                case Android.Views.ViewGroup group:
                    foreach (var child in group.Children)
                        WalkView(child);
                    return;
            }
        }
    }
}
