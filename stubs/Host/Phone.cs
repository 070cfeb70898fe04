// The phone (or tablet) that runs QuataTix.App on the stand-ins: it sets the idiom, platform and screen, starts the
// app on its UI thread, shows the top page (or popup, or alert) as text and plays the user's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfNavigationDrawer.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.RichTextEditor;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;

namespace QuataTix.Host
{
    public sealed class Phone : IDisposable
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(15);
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly object alertSubscriber = new object();
        Size screen;

        Phone(bool tablet, string platform)
        {
            screen = tablet ? new Size(1280, 800) : new Size(411, 823);
            HttpTracker.Start();
            Ui = new UiThread { IsWaitingForUser = () => Alert != null };
            Device.Idiom = tablet ? TargetIdiom.Tablet : TargetIdiom.Phone;
            Device.RuntimePlatform = platform;
            Device.PlatformServices = Ui;
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) => { lock (alerts) alerts.Add(alert); });
        }

        public UiThread Ui { get; }
        public Application App { get; private set; }
        public IReadOnlyList<Exception> Errors => Ui.Errors;

        public AlertArguments Alert
        {
            get { lock (alerts) return alerts.FirstOrDefault(a => !a.Result.Task.IsCompleted); }
        }

        // Starts QuataTix.App as the phone does, shows its main page and waits until the UI is idle.
        public static Phone Start(string idiom = "tablet", string platform = Device.Android)
        {
            var phone = new Phone(idiom == "tablet", platform);
            phone.Ui.Invoke(() =>
            {
                phone.App = new App();
                phone.App.MainPage?.Layout(new Rectangle(0, 0, phone.screen.Width, phone.screen.Height));
                phone.App.SendStart();
                phone.App.MainPage?.SendAppearing();
            });
            phone.Ui.WaitIdle(IdleTimeout);
            return phone;
        }

        // The page (or popup) on top.
        public Element Top
        {
            get
            {
                var layout = SfPopupLayout.Shown.LastOrDefault();
                if (layout != null)
                    return layout.PopupView.Content;
                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null)
                    return popup;
                return App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage;
            }
        }

        // Runs one command of the host's language, waits until the UI is idle and returns the screen.
        public string Do(string command)
        {
            Ui.Invoke(WatchAll);
            lock (flashes)
                flashes.Clear();
            var parts = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Screen();
            string arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("usage: " + parts[0] + " needs more arguments");
            switch (parts[0])
            {
                case "tap": Ui.Invoke(() => Tap(Find(arg(1)))); break;
                case "type": Ui.Invoke(() => TypeText(Find(arg(1)), parts.Length > 2 ? parts[2] : "")); break;
                case "pick": Ui.Invoke(() => Pick(Find(arg(1)), arg(2))); break;
                case "press": Ui.Invoke(() => Press(Find(arg(1)))); break;
                case "drag": Ui.Invoke(() => Drag(Find(arg(1)), Find(arg(2)))); break;
                case "pinch": Ui.Invoke(() => Raise(Gesture(Find(arg(1)), "Pinched"), "Pinched", new PinchEventArgs { TotalScale = double.Parse(arg(2), CultureInfo.InvariantCulture) })); break;
                case "scroll": Ui.Invoke(() => Scroll(Find(arg(1)))); break;
                case "yes": case "no": Answer(parts[0] == "yes"); break;
                case "back": Ui.Invoke(Back); break;
                case "rotate": screen = new Size(screen.Height, screen.Width); Ui.Invoke(LayOut); break;
                case "location": Xamarin.Essentials.Geolocation.Fix = new Xamarin.Essentials.Location(double.Parse(arg(1), CultureInfo.InvariantCulture), double.Parse(arg(2), CultureInfo.InvariantCulture)); break;
                case "photo": Plugin.Media.CrossMedia.NextPhoto = Path.GetFullPath(arg(1)); break;
                default: throw new ArgumentException("unknown command " + parts[0]);
            }
            Ui.WaitIdle(IdleTimeout);
            return Screen();
        }

        void Answer(bool yes)
        {
            var alert = Alert ?? throw new InvalidOperationException("no alert is open");
            Ui.Invoke(() => alert.SetResult(yes));
        }

        void LayOut()
        {
            var bounds = new Rectangle(0, 0, screen.Width, screen.Height);
            App.MainPage.Layout(bounds);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                popup.Layout(bounds);
        }

        void Back()
        {
            var layout = SfPopupLayout.Shown.LastOrDefault();
            if (layout != null)
                layout.IsOpen = false;
            else if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                var popup = PopupNavigation.Instance.PopupStack.Last();
                if (!popup.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePageAsync(popup);
            }
            else
                App.MainPage.SendBackButtonPressed();
        }

        void Tap(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                switch (e)
                {
                    case SfButton sfButton: sfButton.SendClicked(); return;
                    case Button button: button.SendClicked(); return;
                    case SfRadioButton radio: radio.IsChecked = true; return;
                    case SfCheckBox box: box.IsChecked = box.IsChecked != true; return;
                    case SfSwitch toggle: toggle.IsOn = toggle.IsOn != true; return;
                    case StepView step: Raise(step.Parent, "StepTapped", new StepTappedEventArgs { Item = step }); return;
                    case SfTabItem item: ((SfTabView)item.Parent).SelectedIndex = ((SfTabView)item.Parent).Items.IndexOf(item); return;
                }
                if (Handler(e, "Tapped") != null)
                {
                    Raise(e, "Tapped", new TapEventArgs { Touches = new[] { Touch(element, e) } });
                    return;
                }
            }
            throw new InvalidOperationException("nothing to tap there");
        }

        // Where a tap on element lands in target, the element that answers it: nothing is measured, so only the fixed
        // grid columns and rows (and spacings) before the element and its ancestors count.
        static Point Touch(Element element, Element target)
        {
            double x = 1, y = 1;
            for (var e = element; e != target; e = e.Parent)
                if (e.Parent is Grid grid)
                {
                    x += Enumerable.Range(0, Grid.GetColumn(e)).Sum(i => grid.ColumnSpacing + (i < grid.ColumnDefinitions.Count && grid.ColumnDefinitions[i].Width.IsAbsolute ? grid.ColumnDefinitions[i].Width.Value : 0));
                    y += Enumerable.Range(0, Grid.GetRow(e)).Sum(i => grid.RowSpacing + (i < grid.RowDefinitions.Count && grid.RowDefinitions[i].Height.IsAbsolute ? grid.RowDefinitions[i].Height.Value : 0));
                }
            return new Point(x, y);
        }

        void TypeText(Element element, string text)
        {
            if (element is SfTextInputLayout layout)
                element = layout.InputView;
            switch (element)
            {
                case InputView input when input.IsEnabled && !input.IsReadOnly: input.Text = text; break;
                case SfRichTextEditor editor when editor.IsEnabled: editor.Text = text; break;
                case SfComboBox combo when combo.IsEnabled && combo.IsEditableMode && text == "": combo.SelectedItem = null; break; // its text deleted
                default: throw new InvalidOperationException("no text can be typed there");
            }
        }

        void Pick(Element element, string value)
        {
            if (element is SfTextInputLayout layout)
                element = layout.InputView;
            if (element is VisualElement visual && !visual.IsEnabled)
                throw new InvalidOperationException("it is disabled");
            switch (element)
            {
                case SfComboBox combo:
                    combo.SelectedItem = combo.DataSource?.Cast<object>().FirstOrDefault(item => string.Equals(combo.DisplayText(item), value, StringComparison.OrdinalIgnoreCase))
                        ?? throw new InvalidOperationException("no item \"" + value + "\"");
                    break;
                case Xamarin.Forms.DatePicker date: date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                case TimePicker time: time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); break;
                case Slider slider: slider.Value = double.Parse(value, CultureInfo.InvariantCulture); break;
                case SfCalendar calendar:
                    var days = value.Split("..");
                    calendar.SelectedRange = new SelectionRange(DateTime.Parse(days[0], CultureInfo.InvariantCulture), DateTime.Parse(days[days.Length - 1], CultureInfo.InvariantCulture));
                    break;
                case SfTabView tabs:
                    tabs.SelectedIndex = tabs.Items.IndexOf(tabs.Items.First(i => i.Title == value));
                    break;
                default: throw new InvalidOperationException("nothing to pick there");
            }
        }

        void Press(Element element)
        {
            var target = Gesture(element, "LongPressing", "LongPressed");
            Raise(target, "LongPressing", new LongPressEventArgs());
            Raise(target, "LongPressed", new LongPressEventArgs());
        }

        void Drag(Element from, Element to)
        {
            var target = Gesture(from, "Panning", "Panned");
            var start = Absolute(target);
            var end = Absolute(to);
            var touch = new Point(end.X + to.Width() / 2 - start.X, end.Y + to.Height() / 2 - start.Y);
            Raise(target, "LongPressing", new LongPressEventArgs());
            Raise(target, "Panning", new PanEventArgs { DeltaDistance = touch, TotalDistance = touch, Touches = new[] { touch } });
            Raise(target, "Panned", new PanEventArgs { TotalDistance = touch, Touches = new[] { touch } });
            Raise(target, "LongPressed", new LongPressEventArgs());
        }

        void Scroll(Element element)
        {
            var scroll = Ancestors(element).OfType<ScrollView>().FirstOrDefault()
                ?? throw new InvalidOperationException("nothing scrolls there");
            scroll.ScrollToAsync(scroll.ScrollX, Math.Max(0, scroll.ContentSize.Height - scroll.Height), false);
        }

        static Point Absolute(Element element)
        {
            double x = 0, y = 0;
            foreach (var e in Ancestors(element).OfType<VisualElement>().TakeWhile(e => !(e is Page)))
            {
                x += e.X;
                y += e.Y;
            }
            return new Point(x, y);
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                yield return e;
        }

        static Element Gesture(Element element, params string[] events)
        {
            return Ancestors(element).FirstOrDefault(e => events.Any(name => Handler(e, name) != null))
                ?? throw new InvalidOperationException("nothing there answers " + string.Join("/", events));
        }

        static Delegate Handler(object target, string eventName)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
                    return (Delegate)field.GetValue(target);
            }
            return null;
        }

        static void Raise(object target, string eventName, EventArgs args)
        {
            try
            {
                Handler(target, eventName)?.DynamicInvoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // The element at PATH on the screen: names (x:Name or the field that holds it) and child indexes, "/"-separated.
        public Element Find(string path)
        {
            return Ui.Invoke(() =>
            {
                var tree = new Tree(Top);
                Element current = null;
                foreach (var segment in path.Split('/'))
                {
                    if (int.TryParse(segment, out var index))
                    {
                        var children = tree.Children(current ?? Top).ToList();
                        current = index < children.Count ? children[index].Item2 : throw new ArgumentException("no child " + index + " in " + path);
                    }
                    else
                    {
                        var matches = tree.Descendants(current ?? Top).Where(e => tree.Name(e) == segment).ToList();
                        current = matches.FirstOrDefault(tree.Visible) ?? matches.FirstOrDefault() ?? throw new ArgumentException("nothing named " + segment + " in " + path);
                    }
                }
                return current ?? Top;
            });
        }

        public T Find<T>(string path) where T : Element => (T)Find(path);

        // Like a platform's renderers, the host follows the elements' visibility, so that what shows only for a
        // moment during a command (a banner) is still reported.
        readonly HashSet<Element> watched = new HashSet<Element>();
        readonly List<Tuple<Element, string>> flashes = new List<Tuple<Element, string>>();

        void WatchAll()
        {
            var roots = new List<Element> { App };
            roots.AddRange(PopupNavigation.Instance.PopupStack);
            foreach (var root in roots)
                Watch(root);
        }

        void Watch(Element element)
        {
            if (watched.Add(element))
                element.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(VisualElement.IsVisible) && sender is VisualElement visual && visual.IsVisible)
                    {
                        var texts = new[] { visual }.Concat(new Tree(visual).Descendants(visual)).Select(Describe).Where(d => d != null && d.StartsWith("\""));
                        lock (flashes)
                            flashes.Add(Tuple.Create((Element)visual, string.Join("  ", texts)));
                    }
                };
            foreach (var child in element.LogicalChildren)
                if (child != null)
                    Watch(child);
        }

        // The screen as text: the open alert, then one line per visible element with a name, a text or a gesture.
        public string Screen()
        {
            return Ui.Invoke(() =>
            {
                var text = new StringBuilder();
                var alert = Alert;
                if (alert != null)
                    text.AppendLine("ALERT \"" + alert.Title + "\" \"" + alert.Message + "\" [" + alert.Accept + "] [" + alert.Cancel + "]");
                var top = Top;
                if (top == null)
                    return text.Append("== (no page)").ToString();
                text.AppendLine("== " + top.GetType().Name + (top is PopupPage || SfPopupLayout.Shown.Any() ? " (popup)" : ""));
                var tree = new Tree(top);
                var names = tree.Descendants(top).Where(tree.Visible).Select(tree.Name).Where(n => n != null).GroupBy(n => n).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                Write(text, tree, top, "", names);
                lock (flashes)
                    foreach (var flash in flashes.Where(f => !tree.Visible(f.Item1)))
                        text.AppendLine("~ shown meanwhile: " + (tree.Name(flash.Item1) ?? flash.Item1.GetType().Name) + "  " + flash.Item2);
                return text.ToString().TrimEnd();
            });
        }

        void Write(StringBuilder text, Tree tree, Element element, string path, List<string> duplicates)
        {
            foreach (var (index, child) in tree.Children(element))
            {
                if (child is VisualElement v && !v.IsVisible)
                    continue;
                var name = tree.Name(child);
                var childPath = name == null ? (path.Length == 0 ? "" : path + "/") + index : duplicates.Contains(name) && path.Length > 0 ? path + "/" + name : name;
                var line = Describe(child);
                if (name != null || line != null)
                    text.AppendLine(childPath + "  " + child.GetType().Name + (line == null ? "" : "  " + line));
                Write(text, tree, child, childPath, duplicates);
            }
        }

        // Icon-font glyphs (private use characters) are shown as \uXXXX.
        static string Quote(string s) => "\"" + string.Concat((s ?? "").Select(c => c >= '\uE000' && c <= '\uF8FF' ? "\\u" + ((int)c).ToString("x4") : c.ToString())) + "\"";

        static string Describe(Element e)
        {
            var parts = new List<string>();
            switch (e)
            {
                case Xamarin.Forms.Label label: if (label.Text != null || label.FormattedText != null) parts.Add(Quote(label.Text ?? label.FormattedText.ToString())); break;
                case SfButton button: if (button.Text != null) parts.Add(Quote(button.Text)); break;
                case Button button: if (button.Text != null) parts.Add(Quote(button.Text)); break;
                case InputView input:
                    parts.Add(Quote(input.Text ?? ""));
                    if (input.Placeholder != null) parts.Add("placeholder=" + Quote(input.Placeholder));
                    if (input.IsReadOnly) parts.Add("readonly");
                    break;
                case SfRichTextEditor editor: parts.Add(Quote(editor.Text ?? "")); break;
                case SfComboBox combo:
                    parts.Add(combo.SelectedItem != null ? Quote(combo.DisplayText(combo.SelectedItem)) : combo.SelectedValue != null ? "value=" + Quote(combo.SelectedValue.ToString()) : "(none)");
                    if (combo.DataSource != null) parts.Add("items=" + combo.DataSource.Cast<object>().Count());
                    break;
                case Xamarin.Forms.DatePicker date: parts.Add(date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case TimePicker time: parts.Add(time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture)); break;
                case SfRadioButton radio: parts.Add((radio.IsChecked == true ? "(o) " : "( ) ") + Quote(radio.Text)); break;
                case SfCheckBox box: parts.Add((box.IsChecked == true ? "[x] " : "[ ] ") + Quote(box.Text)); break;
                case SfSwitch toggle: parts.Add(toggle.IsOn == true ? "on" : "off"); break;
                case Slider slider: parts.Add("value=" + slider.Value.ToString(CultureInfo.InvariantCulture)); break;
                case SfTabItem item: parts.Add(Quote(item.Title)); break;
                case StepView step: parts.Add(Quote(step.PrimaryText) + " " + step.Status); break;
                case SfTextInputLayout layout:
                    if ((layout.Hint ?? layout.HelperText) != null) parts.Add(Quote(layout.Hint ?? layout.HelperText));
                    if (layout.HasError) parts.Add("error=" + Quote(layout.ErrorText));
                    break;
                case Image image: if (image.Source != null) parts.Add("source=" + image.Source); break;
                case SfImageEditor editor: if (editor.Source != null) parts.Add("source=" + editor.Source); break;
                case SfChip chip: parts.Add(Quote(chip.Text)); break;
                case ActivityIndicator busy: if (busy.IsRunning) parts.Add("running"); break;
                case SfCalendar calendar: if (calendar.SelectedRange != null) parts.Add(calendar.SelectedRange.StartDate.ToString("yyyy-MM-dd") + ".." + calendar.SelectedRange.EndDate.ToString("yyyy-MM-dd")); break;
                case SfNavigationDrawer drawer: parts.Add(drawer.IsOpen ? "open" : "closed"); break;
                case BoxView box: if (box.BackgroundColor != Color.Default) parts.Add("bg=" + box.BackgroundColor.ToHex()); break;
            }
            bool gesture = Handler(e, "Tapped") != null || Handler(e, "LongPressing") != null;
            if (gesture)
            {
                parts.Add("[tap]");
                var background = ((VisualElement)e).BackgroundColor;
                if (background == Color.Default && e.LogicalChildren.FirstOrDefault() is VisualElement first)
                    background = first.BackgroundColor;
                if (background != Color.Default)
                    parts.Add("bg=" + background.ToHex());
            }
            if (e is VisualElement visual && !visual.IsEnabled)
                parts.Add("disabled");
            return parts.Count == 0 ? null : string.Join("  ", parts);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
            Ui.Invoke(() =>
            {
                foreach (var layout in SfPopupLayout.Shown.ToList())
                    layout.IsOpen = false;
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                    PopupNavigation.Instance.RemovePageAsync(popup);
            });
            // The app's hub connections close with its process.
            if (App?.MainPage is NavigationPage navigation)
                foreach (var page in navigation.NavigationStack)
                    foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                        if (field.GetValue(page) is Microsoft.AspNetCore.SignalR.Client.HubConnection hub)
                            hub.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(5));
            Ui.Dispose();
            MessagingCenter.ClearSubscribers();
            App = null;
            Application.Current = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        // The element tree as the screen shows it: a drawer's content only while open, a tab view's selected tab only,
        // and the names of elements (x:Name, or the field of the view that holds them).
        sealed class Tree
        {
            readonly Dictionary<Element, string> fieldNames = new Dictionary<Element, string>();

            public Tree(Element top)
            {
                if (top != null)
                    foreach (var e in new[] { top }.Concat(Descendants(top)).ToList())
                        if (e.GetType().Namespace?.StartsWith("QuataTix") == true)
                            foreach (var field in e.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                                if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(e) is Element value && !fieldNames.ContainsKey(value))
                                    fieldNames[value] = field.Name;
            }

            public string Name(Element e) => e.StyleId ?? (fieldNames.TryGetValue(e, out var name) ? name : null);

            public IEnumerable<(int, Element)> Children(Element e)
            {
                var children = e.LogicalChildren.ToList();
                for (int i = 0; i < children.Count; i++)
                {
                    if (e is SfNavigationDrawer drawer && children[i] == drawer.DrawerContentView && !drawer.IsOpen)
                        continue;
                    if (e is SfTabView tabs && i != tabs.SelectedIndex)
                        continue;
                    if (e is Xamarin.Forms.Label)
                        continue;
                    if (children[i] != null)
                        yield return (i, children[i]);
                }
            }

            public IEnumerable<Element> Descendants(Element e)
            {
                foreach (var (_, child) in Children(e))
                {
                    yield return child;
                    foreach (var d in Descendants(child))
                        yield return d;
                }
            }

            public bool Visible(Element e) => Ancestors(e).OfType<VisualElement>().All(v => v.IsVisible);
        }
    }

    static class VisualExtensions
    {
        public static double Width(this Element e) => e is VisualElement v && v.Width > 0 ? v.Width : 0;
        public static double Height(this Element e) => e is VisualElement v && v.Height > 0 ? v.Height : 0;
    }
}
