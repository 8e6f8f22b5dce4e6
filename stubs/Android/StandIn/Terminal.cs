// Stands in for the handheld's screen, keys and scanners: starts the app's launcher activity on
// the stand-in main loop, runs text commands (tap, type, item, swipe, menu, scan, camera, back,
// wait, quit) and prints what the top window shows. Used by host/ and by tests in-process.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AWidget = Android.Widget;

namespace StandIn
{
    public static class Terminal
    {
        static MainLoop _loop;
        static AsyncHandlers _handlers;
        /// <summary>The list row last swiped open (swipe X left/right/up/down on a SwipeView): its
        /// items are named before those of the other rows.</summary>
        static SwipeView _swiped;

        /// <summary>The app is finished (launcher activity gone).</summary>
        public static bool Closed => Windows.Closed;

        /// <summary>How many times the app was started in this process (each start stands for a new
        /// process of the app: stand-ins outside this assembly start afresh when it changes).</summary>
        public static int Starts { get; private set; }

        /// <summary>Prepares folders, starts the main loop and the app's [Activity(MainLauncher = true)].</summary>
        public static void Start(Assembly app)
        {
            Stop();
            Starts++;
            _swiped = null;
            Windows.Reset();
            Camera.Reset();
            Android.Content.Broadcasts.Clear();
            Devices.Reload();
            Layouts.Reset();
            Layouts.App = app;
            Android.App.Application.Reset();
            Android.Content.Res.Resources.Reset();
            FormsPlatform.Reset();
            DeviceOutput.Take();
            Folders.Prepare();
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var launcher = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + app.GetName().Name);
            _loop = new MainLoop();
            _loop.AfterBatch += () =>
            {
                if (FormsPlatform.App != null)
                    FormsPlatform.Sync();
            };
            var handlers = _handlers = new AsyncHandlers();
            _loop.Post(() =>
            {
                handlers.Inner = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(handlers);
                var activity = (Activity)Activator.CreateInstance(launcher, true);
                Windows.AddActivity(activity);
                activity.PerformCreate(null);
            });
            WaitIdle();
        }

        /// <summary>Ends the main loop; Start may be called again.</summary>
        public static void Stop()
        {
            _loop?.Stop();
            _loop = null;
        }

        /// <summary>The screen now.</summary>
        public static string Screen => _loop == null ? "(not started)" : _loop.Invoke(() => Text(Scene.Take()));

        /// <summary>Runs one command, waits until the app settles, returns device output and the screen.</summary>
        public static string Send(string command)
        {
            if (_loop == null)
                throw new InvalidOperationException("Terminal.Start first");
            command = (command ?? "").Trim();
            string note = null;
            if (command.Length > 0 && !command.StartsWith("#"))
            {
                var parts = command.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
                if (verb == "quit")
                {
                    Stop();
                    return "(quit)";
                }
                long timers = Timer.ActiveCount;
                try
                {
                    note = _loop.Invoke(() => Run(verb, rest));
                }
                catch (Exception e)
                {
                    note = "? " + (e.InnerException ?? e).Message;
                }
                WaitIdle(verb == "wait" ? 1000 : 150, verb == "wait" ? -1 : timers);
            }
            var screen = _loop == null ? "(stopped)" : _loop.Invoke(() => Text(Scene.Take()));
            var sb = new StringBuilder();
            foreach (var line in DeviceOutput.Take())
                sb.AppendLine(line);
            if (note != null)
                sb.AppendLine(note);
            sb.Append(screen);
            return sb.ToString();
        }

        /// <summary>Reads commands until quit or end of input, printing the screen after each.</summary>
        public static int RunConsole(TextReader input, TextWriter output)
        {
            if (_loop == null)
                return 1;
            output.WriteLine(Send("show"));
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                output.WriteLine("> " + line);
                output.WriteLine(Send(line));
                output.Flush();
                if (_loop == null || Closed)
                    break;
            }
            Stop();
            return 0;
        }

        static string Text(Scene s) => string.Join(Environment.NewLine, s.Lines);

        /// <summary>The main thread's synchronization context counting the app's async void handlers
        /// that have begun and not ended: an await in one may wake the app later.</summary>
        sealed class AsyncHandlers : SynchronizationContext
        {
            internal SynchronizationContext Inner;
            internal int Running;

            public override void Post(SendOrPostCallback d, object state) => Inner.Post(d, state);

            public override void Send(SendOrPostCallback d, object state) => Inner.Send(d, state);

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref Running);

            public override void OperationCompleted() => Interlocked.Decrement(ref Running);
        }

        /// <summary>The main loop's idle time that ends a command which left nothing to wake the app.</summary>
        const int ShortIdleMs = 50;

        /// <summary>Until no background work is queued, no progress dialog is open and the main loop
        /// has been idle idleMs; or only ShortIdleMs when no timer was set since the command began
        /// (timers counts them then; -1: not known) and no async void handler is still running: a
        /// delay, a device scan or a web request's time-out would wake the app later (at most 20 s).</summary>
        static void WaitIdle(int idleMs = 150, long timers = -1)
        {
            var sw = Stopwatch.StartNew();
            bool timerSet = false;
            while (sw.ElapsedMilliseconds < 20000 && _loop != null)
            {
                long active = Timer.ActiveCount;
                timerSet |= active > timers;
                timers = active;
                bool quick = !timerSet && _handlers.Running == 0;
                if (_loop.IsIdle(quick ? ShortIdleMs : idleMs) && ThreadPool.PendingWorkItemCount == 0 && !ProgressShown())
                    return;
                Thread.Sleep(5);
            }
        }

        /// <summary>The top dialog shows a progress bar (a ModalWorker window); one with a question
        /// over it waits for the user, and so does a list filled while it is open (a picker with a
        /// progress bar) once it has an item to choose.</summary>
        static bool ProgressShown() => Windows.TopDialog is Dialog d && d.ContentView != null
            && Scene.VisibleViews(d.ContentView).Any(v => v is AWidget.ProgressBar)
            && !Scene.VisibleViews(d.ContentView).Any(v => v is AWidget.ListView lv && lv.Adapter?.Count > 0);

        // ---- commands (main thread) ----

        static string Run(string verb, string rest)
        {
            switch (verb)
            {
                case "show":
                case "wait":
                    return null;
                case "tap":
                    return Tap(rest);
                case "type":
                    {
                        // X may hold spaces (a visible text): the longest leading words that name
                        // an element exactly are X, the rest is the text
                        var w = rest.Split(' ');
                        var sc = Scene.Take();
                        var k = Enumerable.Range(1, Math.Max(w.Length - 1, 1)).Reverse()
                            .FirstOrDefault(i => Find(sc, string.Join(" ", w.Take(i)), null, false) != null);
                        k = Math.Max(k, 1);
                        return TypeText(string.Join(" ", w.Take(k)), string.Join(" ", w.Skip(k)));
                    }
                case "item":
                    {
                        var s = Scene.Take();
                        if (!int.TryParse(rest, out var n) || n < 1 || n > s.Rows.Count)
                            return $"? no item {rest} (items: {s.Rows.Count})";
                        s.Rows[n - 1]();
                        return null;
                    }
                case "swipe":
                    {
                        var p = rest.Split(' ');
                        return Swipe(string.Join(" ", p.Take(p.Length - 1)), p.Last());
                    }
                case "menu":
                    if (FormsPlatform.App?.MainPage is Shell sh)
                    {
                        sh.FlyoutIsPresented = true;
                        return null;
                    }
                    return "? no menu";
                case "scan":
                    {
                        var intent = new Android.Content.Intent(Devices.ScannerAction);
                        intent.PutExtra(Devices.ScannerExtra, rest);
                        return Android.Content.Broadcasts.Send(intent) == 0 ? "? the scanner has no receiver" : null;
                    }
                case "camera":
                    Camera.Supply(rest);
                    return null;
                case "back":
                    return Back();
                default:
                    return "? unknown command: " + verb;
            }
        }

        static string Back()
        {
            var d = Windows.TopDialog;
            if (d != null)
            {
                if (d.Cancelable)
                    d.Dismiss();
                return null;
            }
            var a = Windows.TopActivity;
            if (a == null)
                return "? no activity";
            a.OnBackPressed();
            return null;
        }

        /// <summary>x:Name / id first, then the visible text (exact, any case, then a part).</summary>
        static object Find(Scene s, string x, Func<object, bool> accept = null, bool partial = true)
        {
            accept = accept ?? (_ => true);
            var all = s.Targets.Where(accept).ToList();
            foreach (var t in all)
            {
                if (t is Element e && Scene.NameOf(e) == x)
                    return t;
                if (t is AView v && v.IdName == x)
                    return t;
            }
            foreach (var t in s.Targets.OfType<Element>())
                if (NameScope.GetNameScope(t) is INameScope ns && ns.FindByName(x) is object o && all.Contains(o))
                    return o;
            foreach (var cmp in new Func<string, bool>[]
            {
                txt => txt == x,
                txt => string.Equals(txt, x, StringComparison.OrdinalIgnoreCase),
                txt => partial && txt.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0
            })
                foreach (var t in all)
                    if (TextsOf(t).Any(txt => txt != null && cmp(txt.Trim())))
                        return t;
            return null;
        }

        static IEnumerable<string> TextsOf(object t)
        {
            switch (t)
            {
                case Label l: yield return Scene.LabelText(l); break;
                case Xamarin.Forms.Button b: yield return b.Text; break;
                case Entry en: yield return en.Placeholder; break;
                case Editor ed: yield return ed.Placeholder; break;
                case RadioButton rb: yield return rb.Content?.ToString(); break;
                case BaseShellItem si: yield return si.Title; break;
                case SwipeItem sw: yield return sw.Text; break;
                case AWidget.EditText _: break; // named by its id, not by what is typed in it
                case AWidget.TextView tv: yield return tv.Text; break;
            }
            if (t is Element e && Scene.ImageName(e) is string img)
            {
                yield return img;
                yield return Path.GetFileNameWithoutExtension(img);
            }
        }

        static string Tap(string x)
        {
            var s = Scene.Take();
            // swipe items are not on the screen until swiped; let them be named, the swiped row's first
            foreach (var sv in s.Targets.OfType<SwipeView>().OrderBy(v => v != _swiped).ToList())
                foreach (var si in Scene.SwipeItems(sv))
                {
                    s.Targets.Add(si);
                    if (si is SwipeItemView siv && siv.Content != null)
                        foreach (var c in Descendants(siv.Content))
                            s.Targets.Add(c);
                }
            var t = Find(s, x);
            switch (t)
            {
                case null:
                    return "? not found: " + x;
                case AView v:
                    for (var n = v; n != null; n = n.ParentGroup)
                        if (n.HasClick || n.HasTouch)
                            return n.Touch() ? null : "? disabled: " + x;
                    return "? nothing to tap: " + x;
                case BaseShellItem item when s.FlyoutShell != null:
                    ((IShellController)s.FlyoutShell).OnFlyoutItemSelected(item);
                    s.FlyoutShell.FlyoutIsPresented = false;
                    return null;
                case Element e:
                    return TapElement(s, e, x);
            }
            return "? nothing to tap: " + x;
        }

        static string TapElement(Scene s, Element e, string x)
        {
            if (e is VisualElement ve && !ve.IsEnabled)
                return "? disabled: " + x;
            switch (e)
            {
                case Xamarin.Forms.Button b:
                    b.SendClicked();
                    return null;
                case ImageButton ib:
                    ib.SendClicked();
                    return null;
                case CheckBox cb:
                    cb.IsChecked = !cb.IsChecked;
                    return null;
                case InputView iv:
                    iv.Focus();
                    return null;
                case RadioButton rb:
                    rb.IsChecked = true;
                    return null;
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return null;
                case SwipeItem si:
                    si.OnInvoked();
                    return null;
            }
            if (Scene.CheckedOf(e) is bool on && !(e is View cv && cv.GestureRecognizers.Count > 0))
            {
                e.GetType().GetProperty("Checked").SetValue(e, !on);
                return null;
            }
            for (var n = e; n != null; n = n.Parent)
            {
                if (n is SwipeItemView siv)
                {
                    siv.OnInvoked();
                    return null;
                }
                if (n is View v && Scene.SendTaps(v))
                    return null;
                if (n is Cell && s.RowOf.TryGetValue(e, out var row))
                {
                    s.Rows[row - 1]();
                    return null;
                }
                if (n is Page)
                    break;
            }
            return "? nothing to tap: " + x;
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            yield return e;
            foreach (var c in Scene.Children(e))
                foreach (var d in Descendants(c))
                    yield return d;
        }

        static string TypeText(string x, string text)
        {
            var s = Scene.Take();
            var t = Find(s, x, o => o is Entry || o is Editor || o is AWidget.EditText || o is Layout || o is ContentView)
                ?? Find(s, x);
            // a label or a composite: the first text field inside it or inside its nearest ancestor
            for (var n = t as Element; n != null && !(t is Entry || t is Editor); n = n.Parent)
            {
                t = Descendants(n).FirstOrDefault(d => d is Entry || d is Editor) ?? t;
                if (n is Page)
                    break;
            }
            switch (t)
            {
                case InputView iv when iv.IsReadOnly || !iv.IsEnabled:
                    return "? read-only: " + x;
                case Entry en:
                    en.Text = text;
                    en.SendCompleted();
                    return null;
                case Editor ed:
                    ed.Text = text;
                    ed.SendCompleted();
                    return null;
                case AWidget.EditText et:
                    if (!et.Enabled)
                        return "? read-only: " + x;
                    et.Text = text;
                    et.SetSelection(et.Text.Length);
                    return null;
                case null:
                    return "? not found: " + x;
            }
            return "? not a text field: " + x;
        }

        static string Swipe(string x, string dir)
        {
            if (!Enum.TryParse<SwipeDirection>(dir, true, out var d))
                return "? direction is left, right, up or down";
            var s = Scene.Take();
            var t = Find(s, x) as Element;
            for (var n = t; n != null; n = n.Parent)
                if (n is View v)
                {
                    var g = v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(r => r.Direction.HasFlag(d)).ToList();
                    if (g.Count > 0)
                    {
                        foreach (var r in g)
                            r.SendSwiped(v, d);
                        return null;
                    }
                    // a row swiped open shows the items of the side it uncovers
                    if (v is SwipeView sv && (d == SwipeDirection.Left ? sv.RightItems : d == SwipeDirection.Right ? sv.LeftItems
                        : d == SwipeDirection.Up ? sv.BottomItems : sv.TopItems) is SwipeItems items && items.Count > 0)
                    {
                        _swiped = sv;
                        return null;
                    }
                }
            return t == null ? "? not found: " + x : "? no swipe " + dir + " on " + x;
        }
    }
}
