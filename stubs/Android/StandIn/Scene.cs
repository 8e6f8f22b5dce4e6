// Stands in for the handheld's display and touch screen: reads what the top window shows (native
// dialog, other activity, modal Forms page, Shell page or flyout) into lines and targets to act on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Xamarin.Forms;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWidget = Android.Widget;

namespace StandIn
{
    /// <summary>One look at the screen: its lines, the things on it, and the numbered list rows.</summary>
    internal sealed class Scene
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>Forms elements and native views in screen order.</summary>
        public readonly List<object> Targets = new List<object>();
        /// <summary>Numbered rows (item N = Rows[N-1]): the action that taps the row.</summary>
        public readonly List<Action> Rows = new List<Action>();
        public Shell FlyoutShell;

        public static Scene Take()
        {
            var s = new Scene();
            s.Read();
            return s;
        }

        void Read()
        {
            if (Windows.Closed)
            {
                Lines.Add("(the app is closed)");
                return;
            }
            var dialog = Windows.TopDialog;
            if (dialog != null)
            {
                ReadDialog(dialog);
                return;
            }
            var act = Windows.TopActivity;
            if (act != null && !(act is Xamarin.Forms.Platform.Android.FormsAppCompatActivity))
            {
                Lines.Add("== " + (act.Title ?? act.GetType().Name) + " ==");
                if (Camera.IsWaiting)
                    Lines.Add("(camera: waiting for a code)");
                return;
            }
            var app = FormsPlatform.App;
            if (app == null)
            {
                Lines.Add("(nothing shown)");
                return;
            }
            var modals = FormsPlatform.Modals;
            if (modals.Count > 0)
            {
                ReadPage(modals[modals.Count - 1]);
                return;
            }
            if (app.MainPage is Shell shell)
            {
                if (shell.FlyoutIsPresented)
                    ReadFlyout(shell);
                else
                    ReadPage(FormsPlatform.ShellPage(shell) ?? (Page)shell);
            }
            else if (app.MainPage != null)
                ReadPage(app.MainPage);
        }

        // ---- native ----

        /// <summary>The app's dialogs show their own views (set with SetContentView).</summary>
        void ReadDialog(Dialog d)
        {
            Lines.Add("== dialog ==");
            if (d.ContentView != null)
                ReadNative(d.ContentView);
        }

        void ReadNative(AView v)
        {
            if (v.Visibility != Android.Views.ViewStates.Visible)
                return;
            Targets.Add(v);
            switch (v)
            {
                case AWidget.ListView lv:
                    var rows = lv.Rows();
                    for (int i = 0; i < rows.Count; i++)
                    {
                        int pos = i;
                        Rows.Add(() => lv.PerformItemClick(pos));
                        var texts = rows[i] == null ? new List<string>() : VisibleViews(rows[i]).OfType<AWidget.TextView>()
                            .Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
                        Lines.Add($"  {Rows.Count}. {string.Join(" | ", texts)}");
                    }
                    return;
                case AWidget.EditText et:
                    Lines.Add($"{et.IdName ?? "edit"} = \"{et.Text}\"");
                    return;
                case AWidget.Button b:
                    Lines.Add($"[ {b.Text} ]" + (b.Enabled ? "" : " (disabled)"));
                    return;
                case AWidget.TextView tv:
                    if (!string.IsNullOrEmpty(tv.Text))
                        Lines.Add(tv.Text + (tv.HasClick || tv.HasTouch ? " [tap]" : ""));
                    return;
                case AWidget.ProgressBar pb:
                    Lines.Add(pb.Indeterminate ? "[progress]" : $"[progress {pb.Progress}/{pb.Max}]");
                    return;
            }
            if (v.HasClick || v.HasTouch)
                Lines.Add($"[tap] ({v.IdName})");
            if (v is AViewGroup g)
                foreach (var c in g.Children.ToList())
                    ReadNative(c);
        }

        /// <summary>The view and its descendants that are shown, in screen order.</summary>
        internal static IEnumerable<AView> VisibleViews(AView v)
        {
            if (v.Visibility != Android.Views.ViewStates.Visible)
                yield break;
            yield return v;
            if (v is AViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in VisibleViews(c))
                        yield return d;
        }

        // ---- Forms ----

        void ReadPage(Page page)
        {
            Lines.Add("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
            if (Shell.GetTitleView(page) is View tv)
                Walk(tv);
            Walk(page);
        }

        void ReadFlyout(Shell shell)
        {
            FlyoutShell = shell;
            var sc = (IShellController)shell;
            Lines.Add("== menu ==");
            if (sc.FlyoutHeader != null)
                Walk(sc.FlyoutHeader);
            if (sc.FlyoutContent != null)
                Walk(sc.FlyoutContent);
            else
                foreach (var group in shell.FlyoutItems.Cast<IEnumerable>())
                    foreach (var item in group.OfType<BaseShellItem>())
                        if (item.IsVisible && Shell.GetFlyoutItemIsVisible(item))
                        {
                            Targets.Add(item);
                            Lines.Add("- " + item.Title);
                        }
            if (sc.FlyoutFooter != null)
                Walk(sc.FlyoutFooter);
        }

        void Walk(Element e)
        {
            // Only IsVisible hides an element here, so a view with zero opacity or zero size is
            // still listed even though a device screen would not show it.
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            int start = Lines.Count;
            Targets.Add(e);
            switch (e)
            {
                case Label l:
                    var t = LabelText(l);
                    if (!string.IsNullOrEmpty(t))
                        Lines.Add(t);
                    break;
                case Button b:
                    var bt = string.IsNullOrEmpty(b.Text) ? "(" + (NameOf(b) ?? ImageName(b) ?? "button") + ")" : b.Text;
                    Lines.Add($"[ {bt} ]" + (b.IsEnabled ? "" : " (disabled)"));
                    break;
                case Entry en:
                    Lines.Add($"{NameOf(en) ?? "entry"} = \"{en.Text}\"" + (string.IsNullOrEmpty(en.Placeholder) ? "" : $" ({en.Placeholder})"));
                    break;
                case Editor ed:
                    Lines.Add($"{NameOf(ed) ?? "editor"} = \"{ed.Text}\"" + (string.IsNullOrEmpty(ed.Placeholder) ? "" : $" ({ed.Placeholder})"));
                    break;
                case CheckBox cb:
                    Lines.Add($"[{(cb.IsChecked ? "x" : " ")}] {NameOf(cb)}");
                    break;
                case RadioButton rb:
                    Lines.Add($"({(rb.IsChecked ? "*" : " ")}) {rb.Content ?? NameOf(rb)}");
                    break;
                case Switch sw:
                    Lines.Add($"{NameOf(sw) ?? "switch"}: {(sw.IsToggled ? "on" : "off")}");
                    break;
                case Xamarin.Forms.ListView lv:
                    ReadList(lv);
                    break;
                case SwipeView sv:
                    if (sv.Content != null)
                        Walk(sv.Content);
                    break;
                case Image img when ImageName(img) is string file && System.IO.Path.IsPathRooted(file):
                    // a picture from a file (a photo), not an icon of the app
                    Lines.Add($"[image {System.IO.Path.GetFileName(file)}]");
                    break;
                default:
                    if (CheckedOf(e) is bool on)
                        Lines.Add($"[{(on ? "x" : " ")}] {NameOf(e)}");
                    foreach (var c in Children(e))
                        Walk(c);
                    break;
            }
            if (e is View v)
            {
                var marks = Marks(v);
                if (marks != "")
                {
                    if (Lines.Count > start)
                        Lines[start] += marks;
                    else
                        Lines.Add(marks.Trim() + " " + (NameOf(v) ?? ImageName(v) ?? v.GetType().Name));
                }
            }
        }

        // the item each list was last scrolled to (ScrollTo brings it to view on the device)
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Xamarin.Forms.ListView, object[]> _scrolled =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Xamarin.Forms.ListView, object[]>();

        void ReadList(Xamarin.Forms.ListView lv)
        {
            var scrolled = _scrolled.GetValue(lv, l =>
            {
                var box = new object[1];
                l.ScrollToRequested += (s, a) => box[0] = ((ITemplatedItemsListScrollToRequestedEventArgs)a).Item;
                return box;
            });
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            // Every templated row is read, including rows a device screen would have scrolled out
            // of view, since a device draws only the rows that fit.
            for (int i = 0; i < items.Count; i++)
            {
                var cell = items[i];
                int index = i;
                Rows.Add(() => TapRow(lv, index, cell));
                int at = Lines.Count;
                Lines.Add($"  {Rows.Count}." + (Shifted(cell) || lv.SelectedItem != null && lv.SelectedItem == cell.BindingContext ? " >" : ""));
                var texts = new List<string>();
                if (cell is ViewCell vc && vc.View != null)
                {
                    var sub = new Scene();
                    sub.Walk(vc.View);
                    foreach (var st in sub.Targets)
                    {
                        Targets.Add(st);
                        RowOf[st] = Rows.Count;
                    }
                    texts.AddRange(sub.Lines);
                    if (vc.View is SwipeView sv)
                        texts.AddRange(SwipeItems(sv).Select(si => "{" + SwipeText(si) + "}"));
                }
                else if (cell is TextCell tc)
                    texts.Add(tc.Text);
                Lines[at] += " " + string.Join(" | ", texts.Where(x => !string.IsNullOrEmpty(x)));
                if (scrolled[0] != null && cell.BindingContext == scrolled[0])
                    Lines[at] += " [scrolled to]";
            }
        }

        /// <summary>A touch on a row goes to the card filling it when the card has a tap gesture
        /// (as on the device), else to the list (ItemTapped/SelectedItem).</summary>
        static void TapRow(Xamarin.Forms.ListView lv, int index, Cell cell)
        {
            if (!Card(cell).Any(SendTaps))
                lv.NotifyRowTapped(index, cell);
        }

        /// <summary>The card filling the row is drawn moved right (how the app marks its current row;
        /// a selected row of the list is marked too).</summary>
        static bool Shifted(Cell cell) => Card(cell).Any(v => v.Margin.Left > 0);

        /// <summary>The card filling a row: the cell's view (a swipe row's content) and the content views inside it.</summary>
        static IEnumerable<View> Card(Cell cell)
        {
            var v = (cell as ViewCell)?.View;
            if (v is SwipeView sv)
                v = sv.Content;
            for (; v != null; v = (v as ContentView)?.Content)
                yield return v;
        }

        /// <summary>Sends the view's tap gestures; false when it has none.</summary>
        internal static bool SendTaps(View v)
        {
            var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            foreach (var g in taps)
                g.SendTapped(v);
            return taps.Count > 0;
        }

        /// <summary>For a thing inside a list row: the row number.</summary>
        public readonly Dictionary<object, int> RowOf = new Dictionary<object, int>();

        internal static IEnumerable<Element> SwipeItems(SwipeView sv) =>
            new[] { sv.LeftItems, sv.RightItems, sv.TopItems, sv.BottomItems }
                .Where(x => x != null).SelectMany(x => x.Cast<Element>());

        internal static string SwipeText(Element si)
        {
            if (si is SwipeItem s)
                return s.Text;
            var sc = new Scene();
            if (si is SwipeItemView siv && siv.Content != null)
                sc.Walk(siv.Content);
            return sc.Lines.Count > 0 ? string.Join(" ", sc.Lines)
                : NameOf(si) ?? sc.Targets.OfType<Element>().Select(ImageName).FirstOrDefault(n => n != null) ?? "swipe";
        }

        internal static IEnumerable<Element> Children(Element e) =>
            ((IElementController)e).LogicalChildren.ToList();

        static string Marks(View v)
        {
            string m = "";
            if (v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                m += " [tap]";
            if (v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any())
                m += " [swipe]";
            return m;
        }

        internal static string LabelText(Label l) =>
            l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        internal static string NameOf(Element e) => string.IsNullOrEmpty(e.StyleId) ? null : e.StyleId;

        /// <summary>The state of the app's own check boxes (a bool property Checked).</summary>
        internal static bool? CheckedOf(Element e) =>
            e.GetType().GetProperty("Checked") is System.Reflection.PropertyInfo p && p.PropertyType == typeof(bool) && p.CanWrite
                ? (bool?)p.GetValue(e) : null;

        internal static string ImageName(Element e)
        {
            var src = (e as Image)?.Source ?? (e as ImageButton)?.Source ?? (e as Button)?.ImageSource;
            if (src is FileImageSource f)
                return f.File;
            return null;
        }
    }
}
