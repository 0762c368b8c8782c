// Stand-in for the Android host that runs the app: its main loop (the UI thread), the activity back
// stack, the installed package's resources and manifest, shared preferences and the device's sensors.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Device
    {
        public const string AndroidId = "5f3a9c1e7b2d4086";
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly MainLoop loop = new MainLoop();
        public static Assembly App;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Events = new List<string>();
        public static readonly List<string> Opened = new List<string>();
        public static readonly Dictionary<string, Dictionary<string, object>> Preferences = new Dictionary<string, Dictionary<string, object>>();
        public static bool Home;
        internal static readonly List<(Activity Owner, TaskCompletionSource<bool> Touch)> Fingerprints = new List<(Activity, TaskCompletionSource<bool>)>();
        internal static TaskCompletionSource<string> Camera;
        static readonly Dictionary<int, string> layouts = new Dictionary<int, string>(), raws = new Dictionary<int, string>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static HashSet<string> permissions;
        static BlockingCollection<Action> queue;
        static Thread mainThread;
        static int pending;
        static long lastBackground;

        public static Activity Top => Stack.LastOrDefault();
        public static Dialog TopDialog => Dialogs.LastOrDefault(d => d.Owner == null || d.Owner == Top);
        public static bool CameraOn => Camera != null;
        public static bool FingerprintWaiting => Fingerprints.Count > 0;

        /// <summary>Installs the app: reads its manifest and resource table, and makes this thread the UI thread.</summary>
        public static void Install(Assembly app)
        {
            App = app;
            Stack.Clear(); Dialogs.Clear(); Toasts.Clear(); Events.Clear(); Opened.Clear(); Preferences.Clear();
            Fingerprints.Clear(); layouts.Clear(); raws.Clear(); ids.Clear();
            Home = false; Camera = null; pending = 0;
            queue = new BlockingCollection<Action>();
            Attach();
            // Every thread is set to the invariant culture, unlike a phone, where number and date
            // formatting follow the device's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            permissions = XDocument.Load(app.GetManifestResourceStream("AndroidManifest.xml")).Root
                .Elements("uses-permission").Select(p => (string)p.Attribute(android + "name")).ToHashSet();
            Type resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var (kind, names) in new[] { ("Layout", layouts), ("Raw", raws) })
                foreach (FieldInfo f in resource.GetNestedType(kind).GetFields())
                    names[(int)f.GetValue(null)] = f.Name;
            foreach (FieldInfo f in resource.GetNestedType("Id").GetFields())
                ids[f.Name] = (int)f.GetValue(null);
        }

        /// <summary>Makes the calling thread the UI thread, running the main loop.</summary>
        public static void Attach()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(loop);
        }

        /// <summary>Starts the activity that the app marks as its launcher.</summary>
        public static void Launch()
        {
            Type main = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() => Start(new Intent(Application.Context, main), null, -1));
        }

        /// <summary>
        /// A permission counts as granted just when the manifest declares it, unlike Android 6 and
        /// later, where dangerous permissions such as READ_PHONE_STATE or CALL_PHONE also need the
        /// user's grant at run time.
        /// </summary>
        public static bool Granted(string permission) => permissions.Contains(permission);

        public static int IdOf(string name) => name == "list" ? Android.Resource.Id.List : ids.TryGetValue(name, out int id) ? id : 0;

        public static string NameOf(int id) => id == Android.Resource.Id.List ? "list" : ids.FirstOrDefault(p => p.Value == id).Key;

        internal static string RawName(int id) => raws.TryGetValue(id, out string name) ? name : null;

        public static Stream Asset(string path) => App.GetManifestResourceStream(path);

        /// <summary>Builds the views of a layout from its XML, as LayoutInflater does.</summary>
        internal static View Inflate(int layout, Context context)
        {
            View Build(XElement e)
            {
                // Only the id, text and checked attributes are read, and the id is taken after its
                // slash, so "@+id/amount" gives "amount"; LayoutInflater applies every attribute,
                // including sizes, colours and visibility.
                View view = Widgets.Create(e.Name.LocalName, context);
                string id = (string)e.Attribute(android + "id");
                if (id != null) view.Id = IdOf(id.Substring(id.IndexOf('/') + 1));
                if (view is TextView text) text.Text = (string)e.Attribute(android + "text") ?? "";
                if (view is RadioButton radio) radio.Checked = (string)e.Attribute(android + "checked") == "true";
                foreach (XElement child in e.Elements()) ((ViewGroup)view).AddView(Build(child));
                return view;
            }
            using Stream xml = Asset("layout/" + layouts[layout] + ".xml");
            return Build(XDocument.Load(xml).Root);
        }

        public static void Post(Action action)
        {
            if (Thread.CurrentThread != mainThread) Interlocked.Exchange(ref lastBackground, Environment.TickCount64);
            queue.Add(action);
        }

        /// <summary>Runs on the UI thread: now when called there, else posted to the main loop.</summary>
        public static void OnUi(Action action)
        {
            if (Thread.CurrentThread == mainThread) action();
            else Post(action);
        }

        /// <summary>Runs app code; an exception is the app's crash, shown on the screen.</summary>
        public static void Run(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Events.Add("CRASH: the app stopped: " + e.GetType().Name + ": " + e.Message);
            }
        }

        /// <summary>Runs what is posted until no ProgressDialog shows, no async work is pending and nothing more comes
        /// (a background thread of the app has been quiet for quietMs).</summary>
        public static void Settle(int quietMs = 150)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end)
            {
                bool busy = Dialogs.Any(d => d is ProgressDialog) || Volatile.Read(ref pending) > Fingerprints.Count + (CameraOn ? 1 : 0)
                    || Environment.TickCount64 - Interlocked.Read(ref lastBackground) < quietMs;
                if (queue.TryTake(out Action action, busy ? 20 : 30)) Run(action);
                else if (!busy) return;
            }
        }

        internal static void Start(Intent intent, Activity caller, int requestCode)
        {
            // Three kinds of intent are handled. An explicit one starts its class without any
            // manifest check. A call is only logged, with no CALL_PHONE check, where Android
            // throws SecurityException without that permission. Anything else is dropped silently,
            // where Android throws ActivityNotFoundException when no activity answers.
            if (intent.Component != null)
            {
                Activity activity = New(intent.Component, intent, caller, requestCode);
                Stack.Add(activity);
                Run(() => activity.Create());
            }
            else if (intent.Action == Intent.ActionCall) Events.Add("Call placed to " + intent.Data.ToString().Substring(4));
            else if (intent.Categories.Contains(Intent.CategoryHome))
            {
                // Leaving for the home screen closes every activity on the stack, while Android
                // keeps them alive in the background.
                Home = true;
                Events.Add("Home screen: the app was left");
                foreach (Activity activity in Stack.ToArray()) Close(activity);
            }
        }

        static Activity New(Type type, Intent intent, Activity caller, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            return activity;
        }

        /// <summary>Closes the activity and hands its result, as it stands now, to its caller: a SetResult after this is not seen.</summary>
        internal static void Finish(Activity activity)
        {
            if (!Stack.Contains(activity)) return;
            Intent data = activity.ResultData?.Copy();
            Result resultCode = activity.ResultCode;
            Close(activity);
            Activity caller = activity.Caller;
            if (caller != null && activity.RequestCode >= 0 && Stack.Contains(caller))
                Post(() => caller.ActivityResult(activity.RequestCode, resultCode, data));
        }

        internal static void Recreate(Activity old)
        {
            Activity activity = New(old.GetType(), old.Intent, old.Caller, old.RequestCode);
            Stack[Stack.IndexOf(old)] = activity;
            Close(old);
            // The new instance starts from nothing: fields of the old activity are lost and
            // OnCreate gets no saved state.
            Run(() => activity.Create());
        }

        static void Close(Activity activity)
        {
            Stack.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            foreach (var wait in Fingerprints.Where(f => f.Owner == activity).ToArray()) Touch(wait.Touch, false);
        }

        /// <summary>A finger on the sensor: the enrolled one or another.</summary>
        public static bool Touch(bool enrolled)
        {
            if (Fingerprints.Count == 0) return false;
            Touch(Fingerprints.Last().Touch, enrolled);
            return true;
        }

        static void Touch(TaskCompletionSource<bool> touch, bool enrolled)
        {
            Fingerprints.RemoveAll(f => f.Touch == touch);
            touch.TrySetResult(enrolled);
        }

        /// <summary>The camera sees a QR code holding the text; null closes the camera without one.</summary>
        public static bool Scan(string text)
        {
            TaskCompletionSource<string> camera = Camera;
            if (camera == null) return false;
            Camera = null;
            camera.SetResult(text);
            return true;
        }

        class MainLoop : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => OnUi(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref pending);
            public override void OperationCompleted() => Interlocked.Decrement(ref pending);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
