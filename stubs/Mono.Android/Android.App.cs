// Stand-in for Android.App and Android.Content: the activity stack (NoHistory honoured), services,
// intents, dialogs, notifications and raw resources of the app, on the main looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public View ContentView { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                var wasTop = Phone.Activities.LastOrDefault() == this;
                if (!Phone.Activities.Remove(this))
                    return;
                if (wasTop)
                    OnPause();
                OnDestroy();
                if (wasTop && Phone.Activities.Count > 0)
                    Phone.Activities.Last().OnResume();
            });
        }

        public void SetContentView(View view) => ContentView = view;

        public void SetContentView(int layoutResID) => ContentView = Resources.Inflate(this, layoutResID);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        /// <summary>
        /// The request code is dropped and no result ever comes back. Android calls
        /// OnActivityResult on the calling activity when the started one finishes.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        internal static void Launch(Intent intent)
        {
            // An intent without a component is only printed. Android resolves such an implicit
            // intent to a matching activity, or throws ActivityNotFoundException when none
            // matches.
            if (intent.Component == null)
            {
                Phone.Show("[intent] " + intent.Action);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            var previous = Phone.Activities.LastOrDefault();
            Phone.Activities.Add(activity);
            // The new activity is created before the previous one is paused, and OnStart is never
            // called. Android pauses the previous activity first, then runs the new one's
            // OnCreate, OnStart and OnResume.
            activity.OnCreate(null);
            if (previous != null)
            {
                previous.OnPause();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true && Phone.Activities.Remove(previous))
                    previous.OnDestroy();
            }
            activity.OnResume();
        }
    }

    public abstract class Service : Context
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int lastStartId;

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        internal static void Start(Intent intent)
        {
            if (!running.TryGetValue(intent.Component, out var service))
                running[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component, true);
            service.OnStartCommand(intent, 0, ++lastStartId);
        }
    }

    public class AlertDialog
    {
        readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();
        string title, message;

        public class Builder
        {
            public Builder(Context context) { }

            public AlertDialog Create() => new AlertDialog();
        }

        public void SetTitle(string title) => this.title = title;
        public void SetMessage(string message) => this.message = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => buttons.Add((text, handler));
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => buttons.Add((text, handler));

        public void Show()
        {
            Phone.Ask($"{title}: {message}", buttons.Select(b => b.Text).ToArray(),
                answer => buttons.First(b => b.Text == answer).Handler(this, new DialogClickEventArgs(buttons.FindIndex(b => b.Text == answer))));
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Line;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        /// <summary>
        /// The id is ignored, and each call prints a new line. Android replaces a shown
        /// notification that has the same id.
        /// </summary>
        public void Notify(int id, Notification notification) => Phone.Show("[notification] " + notification.Line);
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;

        public Res.Resources Resources { get; } = new Res.Resources();

        public virtual void StartActivity(Intent intent) => new Handler(Looper.MainLooper).Post(() => Android.App.Activity.Launch(intent));

        public virtual void StartService(Intent intent) => new Handler(Looper.MainLooper).Post(() => Android.App.Service.Start(intent));

        /// <summary>
        /// Any name but the notification service gives null in this stub. Android returns the
        /// matching system service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == NotificationService ? Android.App.NotificationManager.Instance : null;
    }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; }
        public Type Component { get; }
        public Bundle Extras { get; } = new Bundle();
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value) { Extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, byte[] value) { Extras.Values[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    // The app's resources as aapt would have packed them: the ids are the fields of its Resource class,
    // the files those ids name are in Resources/<kind>/ beside the app.
    public class Resources
    {
        public Stream OpenRawResource(int id) => File.OpenRead(Directory.GetFiles(Folder("raw"), Name("Raw", id) + ".*").First());

        internal View Inflate(Context context, int layoutId)
        {
            var root = System.Xml.Linq.XElement.Load(Path.Combine(Folder("layout"), Name("Layout", layoutId) + ".xml"));
            return Inflate(context, root);
        }

        View Inflate(Context context, System.Xml.Linq.XElement element)
        {
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(System.Xml.Linq.XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null)
                view.Id = (int)Ids("Id").First(f => f.Name == id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            // Only the android:id attribute is applied to each view. Android's layout inflater
            // also applies the element's other attributes and layout parameters.
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Inflate(context, child));
            return view;
        }

        static string Folder(string kind) => Path.Combine(AppContext.BaseDirectory, "Resources", kind);

        static string Name(string kind, int id) => Ids(kind).First(f => (int)f.GetValue(null) == id).Name;

        static IEnumerable<FieldInfo> Ids(string kind) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static));
    }
}
