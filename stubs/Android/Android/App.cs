// Stands in for android.app: activities (start for result, finish, back), the application context,
// dialogs shown on the stand-in screen, and the [Activity] attribute.
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
    }

    public class Application : Context
    {
        static Application _context;

        /// <summary>The application context.</summary>
        public static Context Context => _context ?? (_context = new Application());

        internal static void Reset() => _context = null;
    }

    public class Activity : Context
    {
        Activity _starter;
        int _requestCode = -1;
        Result _resultCode = Result.Canceled;
        Intent _resultData;

        public bool IsFinishing { get; private set; }

        public void SetTitle(string title) => Title = title;

        public string Title { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>Hardware Back: by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Starts the activity the intent names by its Java class name; its result comes
        /// back to OnActivityResult.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var type = Activities.Find(intent.ComponentName)
                ?? throw new ActivityNotFoundException("no activity is registered as " + intent.ComponentName);
            MainLoop.PostOrRun(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type, true);
                activity._starter = this;
                activity._requestCode = requestCode;
                Windows.AddActivity(activity);
                activity.PerformCreate(null);
            });
        }

        public void SetResult(Result resultCode)
        {
            _resultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            _resultCode = resultCode;
            _resultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            MainLoop.PostOrRun(() =>
            {
                Windows.RemoveActivity(this);
                if (_starter != null && _requestCode >= 0)
                    _starter.OnActivityResult(_requestCode, _resultCode, _resultData);
            });
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Dialog : Java.Lang.Object
    {
        /// <summary>
        /// The context is ignored in this stub, unlike Android, where it supplies the dialog's
        /// theme and window.
        /// </summary>
        public Dialog(Context context)
        {
        }

        public Window Window { get; } = new Window();

        public bool IsShowing { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        internal View ContentView { get; private set; }

        public void SetContentView(View view) => ContentView = view;

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// Empty in this stub, unlike Android, where this flag makes a touch outside the dialog
        /// cancel it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            Windows.AddDialog(this);
        }

        /// <summary>Raised when the dialog goes away: dismissed, cancelled (Back) or an item chosen.</summary>
        public event EventHandler DismissEvent;

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Windows.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;

            public Builder(Context context)
            {
                _context = context;
            }

            public AlertDialog Create() => new AlertDialog(_context);
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
    }
}
