// Stands in for Android's window manager: the running activities (launcher first) and the dialogs
// shown over them, top last.
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace StandIn
{
    internal static class Windows
    {
        static readonly object _lock = new object();
        static readonly List<Activity> _activities = new List<Activity>();
        static readonly List<Dialog> _dialogs = new List<Dialog>();

        public static bool Closed { get; set; }

        public static void AddActivity(Activity a)
        {
            lock (_lock)
                _activities.Add(a);
        }

        /// <summary>When the launcher activity goes, the app is closed.</summary>
        public static void RemoveActivity(Activity a)
        {
            lock (_lock)
            {
                bool launcher = _activities.Count > 0 && _activities[0] == a;
                _activities.Remove(a);
                if (launcher)
                    Closed = true;
            }
        }

        public static void AddDialog(Dialog d)
        {
            lock (_lock)
                _dialogs.Add(d);
        }

        public static void RemoveDialog(Dialog d)
        {
            lock (_lock)
                _dialogs.Remove(d);
        }

        public static Activity TopActivity
        {
            get { lock (_lock) return _activities.LastOrDefault(); }
        }

        public static Activity Launcher
        {
            get { lock (_lock) return _activities.FirstOrDefault(); }
        }

        public static Dialog TopDialog
        {
            get { lock (_lock) return _dialogs.LastOrDefault(); }
        }

        public static void Reset()
        {
            lock (_lock)
            {
                _activities.Clear();
                _dialogs.Clear();
                Closed = false;
            }
        }
    }
}
