// Stand-in for Mono.Android's Android.App and Android.Content: activities, intents, dialogs, toasts,
// preferences and system services, run by the stand-in host in Device.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context { }

    public class KeyguardManager
    {
        /// <summary>
        /// Always true in this stub, unlike Android, where it reports whether a PIN, pattern or
        /// password locks the screen.
        /// </summary>
        public bool IsKeyguardSecure => true;
    }

    public class Activity : Context
    {
        string title;
        public View Content;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Intent Intent { get; set; }
        public string Title
        {
            get => title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            set => title = value;
        }
        public Android.App.Application Application => (Android.App.Application)Android.App.Application.Context;

        /// <summary>
        /// OnCreate always gets a null bundle here, even on Recreate, where Android passes the
        /// state saved before the activity was destroyed.
        /// </summary>
        internal void Create() => OnCreate(null);
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetContentView(int layoutResID) => Content = Device.Inflate(layoutResID, this);
        public virtual T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Device.OnUi(action);
        public void StartActivity(Intent intent) => Device.OnUi(() => Device.Start(intent, null, -1));
        public void StartActivityForResult(Intent intent, int requestCode) => Device.OnUi(() => Device.Start(intent, this, requestCode));
        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }
        public void Finish() => Device.OnUi(() => Device.Finish(this));
        public void Recreate() => Device.OnUi(() => Device.Recreate(this));
        /// <summary>
        /// Always false in this stub, while Android gives true after the user has turned a
        /// permission down once.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        /// <summary>
        /// No prompt is shown: each permission's result is taken from CheckSelfPermission and
        /// posted to the main loop, so the user can neither grant nor deny anything here.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Device.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckSelfPermission).ToArray()));
    }

    public class ListActivity : Activity
    {
        readonly ListView list;

        public ListActivity()
        {
            list = new ListView(this) { Id = Android.Resource.Id.List };
            // The clicked row's view is passed as null, unlike Android, which hands the row's own
            // view to OnListItemClick.
            list.ItemClick += (s, e) => OnListItemClick(list, null, e.Position, e.Position);
            Content = list;
        }

        public ArrayAdapter ListAdapter
        {
            get => list.Adapter;
            set => list.Adapter = value;
        }

        protected virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Dialog
    {
        public readonly Activity Owner;
        public View Content;
        public bool Cancelable = true;

        public Dialog(Context context) { Owner = context as Activity; }

        public Window Window { get; } = new Window();
        public void SetContentView(int layoutResID) => Content = Device.Inflate(layoutResID, Owner);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void Show() => Device.OnUi(() => { if (!Device.Dialogs.Contains(this)) Device.Dialogs.Add(this); });
        public void Dismiss() => Device.OnUi(() => Device.Dialogs.Remove(this));
        public void Hide() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;
        public string Title, Message;
        public readonly SortedDictionary<int, (string Label, EventHandler<DialogClickEventArgs> Handler)> Buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        public AlertDialog(Context context) : base(context) { }

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => Content = view;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonPositive] = (text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonNegative] = (text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonNeutral] = (text, handler);

        /// <summary>A press on one of the buttons: the dialog goes and the button's handler runs.</summary>
        public bool Press(string label)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Value.Label, label, StringComparison.OrdinalIgnoreCase));
            if (button.Value.Label == null) return false;
            Dismiss();
            button.Value.Handler?.Invoke(this, new DialogClickEventArgs(button.Key));
            return true;
        }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetCancelable(bool flag) { dialog.SetCancelable(flag); return this; }
            public Builder SetView(View view) { dialog.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton2(text, handler); return this; }
            public AlertDialog Create() => dialog;
            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle { Spinner, Horizontal }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        /// <summary>
        /// Does nothing in this stub, so the style chosen has no effect.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }

        /// <summary>
        /// The indeterminate argument is ignored here, while Android sets the dialog's progress
        /// mode from it.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var progress = new ProgressDialog(context);
            progress.SetTitle(title);
            progress.SetMessage(message);
            progress.Show();
            return progress;
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class ContentResolver { }

    public class Context
    {
        public const string TelephonyService = "phone", KeyguardService = "keyguard";

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public object GetSystemService(string name) =>
            name == TelephonyService ? new Android.Telephony.TelephonyManager() : name == KeyguardService ? new KeyguardManager() : null;

        public Permission CheckSelfPermission(string permission) => Device.Granted(permission) ? Permission.Granted : Permission.Denied;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (Device.Preferences)
            {
                if (!Device.Preferences.TryGetValue(name, out var values)) Device.Preferences[name] = values = new Dictionary<string, object>();
                return new SharedPreferences(values);
            }
        }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionCall = "android.intent.action.CALL";
        public const string CategoryHome = "android.intent.category.HOME";
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        internal readonly List<string> Categories = new List<string>();

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out string value) ? value : null;
        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }
        /// <summary>
        /// The flags are dropped and not kept on the intent, so NewTask changes nothing in this
        /// stub.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        internal Intent Copy()
        {
            var copy = new Intent();
            foreach (var extra in extras) copy.extras[extra.Key] = extra.Value;
            return copy;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly Dictionary<string, object> values, edits = new Dictionary<string, object>();

        public SharedPreferences(Dictionary<string, object> values) { this.values = values; }

        public string GetString(string key, string defValue)
        {
            lock (Device.Preferences) return values.TryGetValue(key, out object value) ? (string)value : defValue;
        }
        /// <summary>
        /// Returns the same object every time, so two editors from one preferences instance share
        /// their pending edits, unlike Android, which gives a fresh editor on each Edit call.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { edits[key] = value; return this; }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { edits[key] = value; return this; }
        /// <summary>
        /// Always reports success here, while Android's Commit gives false when the write to
        /// storage fails.
        /// </summary>
        public bool Commit()
        {
            lock (Device.Preferences) foreach (var edit in edits) values[edit.Key] = edit.Value;
            edits.Clear();
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources { }
}
