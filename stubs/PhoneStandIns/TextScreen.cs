// Stands in for the phone's screen (the Android renderers): prints the page on top as plain text and
// reads the user's touches as commands: tap, type, pick, back, menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace PhoneStandIns
{
    public sealed class TextScreen
    {
        class Item { public string Text; public Action Tap; public Action<string> Type; public Picker Picker; }

        readonly List<Item> items = new List<Item>();
        readonly StringBuilder sb = new StringBuilder();
        bool busy;
        public TimeSpan Quiet = TimeSpan.FromMilliseconds(400), Limit = TimeSpan.FromSeconds(30);

        static UiThread Ui => FormsPlatform.Ui;
        public IReadOnlyList<string> Alerts => FormsPlatform.Alerts;

        /// <summary>The text of the page on top, as the screen shows it now.</summary>
        public string Render() => Ui.Invoke(Draw);

        /// <summary>Runs a command on the main thread, then waits until the app has settled.</summary>
        public void Run(string command)
        {
            Ui.Invoke(() => { Draw(); Do(command.Trim()); });
            WaitSettled();
        }

        public void WaitSettled()
        {
            var clock = Stopwatch.StartNew();
            string last = null;
            var since = TimeSpan.Zero;
            while (clock.Elapsed < Limit)
            {
                Thread.Sleep(50);
                if (!Ui.IsIdle) continue;
                var (text, waiting) = Ui.Invoke(() => (Draw(), busy || Ui.Operations > 0 && FormsPlatform.ModalTop == null));
                if (text != last) { last = text; since = clock.Elapsed; }
                else if (!waiting && clock.Elapsed - since >= Quiet) return;
            }
        }

        public void RunConsole(TextReader input, TextWriter output)
        {
            FormsPlatform.Out = output;
            WaitSettled();
            while (true)
            {
                output.Write(Render() + "> ");
                output.Flush();
                var line = input.ReadLine()?.Trim();
                if (line == null || line == "quit") return;
                try { if (line == "") WaitSettled(); else Run(line); }
                catch (Exception e) { output.WriteLine("? " + e.Message); }
                output.WriteLine();
            }
        }

        void Do(string command)
        {
            var verb = command.Split(' ')[0];
            var rest = command.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "tap": Find(rest, i => i.Tap != null).Tap(); break;
                case "type":
                    var (target, value) = Split(rest);
                    Find(target, i => i.Type != null).Type(value);
                    break;
                case "pick":
                    var (name, choice) = Split(rest);
                    var picker = Find(name, i => i.Picker != null).Picker;
                    var index = int.TryParse(choice, out var n) ? n - 1 : picker.Items.IndexOf(picker.Items.FirstOrDefault(t => Same(t, choice)));
                    if (index < 0 || index >= picker.Items.Count) throw new ArgumentException("No existe el elemento " + choice);
                    picker.SelectedIndex = index;
                    break;
                case "back":
                    var top = FormsPlatform.ModalTop ?? Application.Current.MainPage;
                    if (top.SendBackButtonPressed()) break;
                    // When the page does not handle back and no modal is open, an error is thrown
                    // here, while on Android the activity's default back handling would close or
                    // background the app.
                    if (FormsPlatform.ModalTop != null) top.Navigation.PopModalAsync();
                    else throw new ArgumentException("No hay página anterior");
                    break;
                case "menu":
                    var flyout = FormsPlatform.ShownPages().OfType<FlyoutPage>().FirstOrDefault()
                        ?? throw new ArgumentException("Esta página no tiene menú");
                    flyout.IsPresented = !flyout.IsPresented;
                    break;
                default: throw new ArgumentException("Órdenes: tap <n|texto>, type <n|texto> <valor>, pick <n|texto> <n|elemento>, back, menu, quit");
            }
        }

        /// <summary>A target is one word or number, or a text in quotes; the rest is the value (quotes around it are dropped).</summary>
        static (string, string) Split(string s)
        {
            var end = s.StartsWith("\"") ? s.IndexOf('"', 1) : s.IndexOf(' ');
            if (end < 0) return (s.Trim('"'), "");
            var value = s.Substring(end + 1).Trim();
            return (s.Substring(0, end).Trim('"'), value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value);
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.CurrentCultureIgnoreCase);

        Item Find(string key, Func<Item, bool> fits)
        {
            if (int.TryParse(key, out var n) && n >= 1 && n <= items.Count && fits(items[n - 1])) return items[n - 1];
            var found = items.Where(fits).ToList();
            return found.FirstOrDefault(i => Same(i.Text, key))
                ?? found.FirstOrDefault(i => key != "" && i.Text.IndexOf(key, StringComparison.CurrentCultureIgnoreCase) >= 0)
                ?? throw new ArgumentException("No hay nada así en la pantalla: " + key);
        }

        string Draw()
        {
            items.Clear();
            sb.Clear();
            busy = false;
            var pages = FormsPlatform.ShownPages();
            var page = pages.LastOrDefault();
            if (page == null) return "(pantalla vacía)\n";
            sb.Append("== ").Append(page.Title).AppendLine(" ==");
            Walk(page);
            foreach (var t in pages.SelectMany(p => p.ToolbarItems))
                Add($"(barra) {t.Text ?? Name(t.IconImageSource)}", tap: ((IMenuItemController)t).Activate);
            var flyout = pages.OfType<FlyoutPage>().FirstOrDefault();
            if (flyout != null && flyout.IsPresented)
            {
                sb.AppendLine("-- Menú --");
                Walk(flyout.Flyout);
            }
            return sb.ToString();
        }

        void Add(string text, Action tap = null, Action<string> type = null, Picker picker = null)
        {
            items.Add(new Item { Text = text, Tap = tap, Type = type, Picker = picker });
            sb.Append('[').Append(items.Count).Append("] ").AppendLine(text);
        }

        static string Name(ImageSource s) => s switch
        {
            FileImageSource f => Path.GetFileName(f.File),
            UriImageSource u => u.Uri?.ToString(),
            null => null,
            _ => "foto",
        };

        static Action TapOf(View v)
        {
            var g = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            return g == null ? null : () => g.SendTapped(v);
        }

        static IEnumerable<Element> Children(Element e) => ((IElementController)e).LogicalChildren;

        void Walk(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText?.ToString() ?? l.Text;
                    if (string.IsNullOrWhiteSpace(text)) return;
                    var tap = TapOf(l);
                    if (tap != null) Add(text, tap); else sb.AppendLine(text);
                    return;
                case Image i:
                    var name = Name(i.Source);
                    if (name == null) return;
                    var tapImage = TapOf(i);
                    if (tapImage != null) Add($"[imagen {name}]", tapImage); else sb.AppendLine($"[imagen {name}]");
                    return;
                case Button b:
                    Add(b.Text ?? Name(b.ImageSource), b.SendClicked);
                    return;
                case SearchBar s:
                    Add($"{s.Placeholder}: {s.Text} (búsqueda)", type: v => { s.Text = v; s.OnSearchButtonPressed(); });
                    return;
                case Entry en:
                    Add($"{en.Placeholder}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}", type: v => en.Text = v);
                    return;
                case Editor ed:
                    Add($"{ed.Placeholder}: {ed.Text} (texto)", type: v => ed.Text = v);
                    return;
                case Picker p:
                    Add($"{p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-")} (lista)", picker: p);
                    // Every option is printed under the picker at all times, and pick sets the
                    // selection directly, unlike Android, which lists the options only in a dialog
                    // opened by tapping the picker.
                    for (int k = 0; k < p.Items.Count; k++) sb.Append("    ").Append(k + 1).Append(". ").AppendLine(p.Items[k]);
                    return;
                case ActivityIndicator a:
                    if (a.IsRunning) { busy = true; sb.AppendLine("(cargando...)"); }
                    return;
                case ListView lv:
                    Rows(lv);
                    return;
                case View v when TapOf(v) is Action tapView:
                    Add(string.Join(" | ", Texts(v)), tapView);
                    return;
            }
            foreach (var c in Children(e)) Walk(c);
        }

        /// <summary>Each row through the list's template; a tap runs the row's tap gesture, or the list's row tap.</summary>
        void Rows(ListView lv)
        {
            var cells = lv.TemplatedItems;
            // Every templated row is listed at once, with no scrolling, whereas Android's list
            // creates and shows only the rows that fit on screen.
            for (int k = 0; k < cells.Count; k++)
            {
                var cell = cells[k];
                var index = k;
                var view = (cell as ViewCell)?.View;
                var texts = view != null ? Texts(view) : cell is TextCell tc ? new[] { tc.Text, tc.Detail } : new string[0];
                var gesture = view == null ? null : new[] { view }.Concat(Descendants(view)).OfType<View>().Select(TapOf).FirstOrDefault(t => t != null);
                Add(string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t))), gesture ?? (() => lv.NotifyRowTapped(index, cell)));
            }
        }

        static IEnumerable<Element> Descendants(Element e) =>
            Children(e).Where(c => !(c is VisualElement v) || v.IsVisible).SelectMany(c => new[] { c }.Concat(Descendants(c)));

        static IEnumerable<string> Texts(View v) => new[] { v }.Concat(Descendants(v)).Select(c =>
            c is Label l ? l.FormattedText?.ToString() ?? l.Text : c is Image i && Name(i.Source) != null ? $"[imagen {Name(i.Source)}]" : null)
            .Where(t => !string.IsNullOrWhiteSpace(t));
    }
}
