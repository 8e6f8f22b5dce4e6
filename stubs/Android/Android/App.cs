// Stands in for android.app: activities (start for result, finish, back), the application context,
// dialogs shown on the stand-in screen, and the [Activity] attribute.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public enum LaunchMode
    {
        Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class Application : ContextWrapper
    {
        static Application _context;

        /// <summary>The application context.</summary>
        public static Context Context => _context ?? (_context = new Application());

        internal static void Reset() => _context = null;
    }

    public class Activity : ContextWrapper
    {
        Activity _starter;
        int _requestCode = -1;
        Result _resultCode = Result.Canceled;
        Intent _resultData;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public Window Window { get; } = new Window();

        internal View ContentView { get; private set; }

        public virtual void SetContentView(View view) => ContentView = view;

        public virtual void SetContentView(int layoutResId) =>
            ContentView = new LayoutInflater(this).Inflate(layoutResId, null);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void SetTitle(string title) => Title = title;

        public string Title { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        /// <summary>Hardware Back: by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void RunOnUiThread(Action action)
        {
            var loop = MainLoop.Current;
            if (loop == null || loop.IsMainThread)
                action();
            else
                loop.Post(action);
        }

        public override void StartActivity(Intent intent) => Launch(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Launch(this, intent, requestCode);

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
            Run(() =>
            {
                OnPause();
                OnStop();
                OnDestroy();
                Windows.RemoveActivity(this);
                if (_starter != null && _requestCode >= 0)
                    _starter.OnActivityResult(_requestCode, _resultCode, _resultData);
            });
        }

        /// <summary>Finishes this activity and those below it in the task.</summary>
        public void FinishAffinity()
        {
            foreach (var a in Windows.Activities)
                a.Finish();
        }

        internal void PerformCreate(Bundle state)
        {
            OnCreate(state);
            OnStart();
            OnResume();
        }

        /// <summary>Starts the activity the intent names (a type, or a registered Java class name).</summary>
        internal static void Launch(Activity starter, Intent intent, int requestCode)
        {
            var type = intent.ComponentType ?? Activities.Find(intent.ComponentName ?? intent.Action);
            if (type == null)
                throw new ActivityNotFoundException("No Activity found to handle " + (intent.ComponentName ?? intent.Action));
            Run(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type, true);
                activity.Intent = intent;
                activity._starter = starter;
                activity._requestCode = requestCode;
                Windows.AddActivity(activity);
                activity.PerformCreate(null);
            });
        }

        static void Run(Action action)
        {
            var loop = MainLoop.Current;
            if (loop == null)
                action();
            else
                loop.Post(action);
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window { get; } = new Window();

        public bool IsShowing { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        internal View ContentView { get; private set; }

        internal string Title { get; private set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;

        public void SetContentView(View view) => ContentView = view;

        public void SetCancelable(bool flag) => Cancelable = flag;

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

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Windows.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Hide() => Dismiss();

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly List<(string text, EventHandler<DialogClickEventArgs> handler, int which)> Buttons =
            new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;

        public AlertDialog(Context context) : base(context)
        {
        }

        internal string Message { get; private set; }

        public void SetMessage(string message) => Message = message;

        /// <summary>Runs a built-in button or list item: its handler, then the dialog closes.</summary>
        internal void Click(EventHandler<DialogClickEventArgs> handler, int which)
        {
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            string _title, _message;
            bool _cancelable = true;
            View _view;
            string[] _items;
            EventHandler<DialogClickEventArgs> _itemsHandler;
            readonly List<(string, EventHandler<DialogClickEventArgs>, int)> _buttons =
                new List<(string, EventHandler<DialogClickEventArgs>, int)>();

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title) { _title = title; return this; }
            public Builder SetMessage(string message) { _message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
            public Builder SetView(View view) { _view = view; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons.Add((text, handler, -1)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons.Add((text, handler, -2)); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons.Add((text, handler, -3)); return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _items = items;
                _itemsHandler = handler;
                return this;
            }

            public AlertDialog Create()
            {
                var d = new AlertDialog(_context);
                if (_title != null) d.SetTitle(_title);
                d.SetMessage(_message);
                d.SetCancelable(_cancelable);
                if (_view != null) d.SetContentView(_view);
                d.Buttons.AddRange(_buttons);
                d.Items = _items;
                d.ItemsHandler = _itemsHandler;
                return d;
            }

            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
    }

    public class Fragment : Java.Lang.Object
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}
