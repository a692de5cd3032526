// Stand-in: plain stand-in of Mono.Android's Android.App (activities, dialogs, services) and the host that runs them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class ActionBar
    {
        public string Title { get; set; }
        public int Icon { get; private set; }

        public void SetIcon(int resId)
        {
            Icon = resId;
        }
    }

    public class Activity : Context
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<View> ContextMenuViews = new List<View>();

        public Intent Intent { get; set; }
        public View ContentView { get; private set; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater();

        public Activity()
        {
            ActionBar.Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void Create()
        {
            // The saved state passed to OnCreate is always null in this stub, while Android passes
            // the Bundle saved earlier when it recreates an activity.
            OnCreate(null);
        }

        internal void Resume()
        {
            OnResume();
        }

        internal void Pause()
        {
            OnPause();
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        public void SetContentView(int layoutResId)
        {
            ContentView = new LayoutInflater(this).Inflate(layoutResId, null);
        }

        public View FindViewById(int id)
        {
            return ContentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        public void StartActivity(Intent intent)
        {
            ActivityThread.Start(intent, null, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityThread.Start(intent, this, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                ActivityThread.Post(() => ActivityThread.Remove(this));
            }
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void RunOnUiThread(Action action)
        {
            if (ActivityThread.IsUiThread)
            {
                action();
            }
            else
            {
                ActivityThread.Post(action);
            }
        }

        public void RegisterForContextMenu(View view)
        {
            if (view != null)
            {
                ContextMenuViews.Add(view);
            }
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }
    }

    public class ListActivity : Activity
    {
        IListAdapter listAdapter;

        public ListView ListView => FindViewById<ListView>(Android.Resource.Id.List);

        public IListAdapter ListAdapter
        {
            get { return listAdapter; }
            set
            {
                listAdapter = value;
                ListView list = ListView;
                if (list != null)
                {
                    list.Adapter = value;
                    list.ItemClick -= OnItemClick;
                    list.ItemClick += OnItemClick;
                }
            }
        }

        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            OnListItemClick(ListView, e.View, e.Position, e.Id);
        }

        protected virtual void OnListItemClick(ListView l, View v, int position, long id)
        {
        }
    }

    public class Service : Context
    {
    }

    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);

        internal void HandleIntent(Intent intent)
        {
            OnHandleIntent(intent);
        }
    }

    public class PendingIntent
    {
        Intent intent;

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The context, requestCode and flags are ignored in this stub, so each call gives a
            // new PendingIntent. Android uses the request code and intent to find a matching one
            // and, with UpdateCurrent, replaces its extras.
            return new PendingIntent { intent = intent };
        }

        /// <summary>
        /// In this stub, the matching IntentService's OnHandleIntent runs at once on the caller's
        /// thread and finishes before Send returns. Android's IntentService handles the intent
        /// later, on its own worker thread.
        /// </summary>
        public void Send()
        {
            ActivityThread.StartService(intent);
        }
    }

    public class AlertDialog
    {
        internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public string Title { get; private set; }
        public string Message { get; private set; }
        public IEnumerable<string> ButtonTexts => Buttons.Select(Sel => Sel.Key);

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The icon is dropped in this stub, while Android shows it in the dialog's title area.
        /// </summary>
        public void SetIcon(int resId)
        {
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
        }

        /// <summary>
        /// Android's SetButton2 sets the dialog's negative button; here it is just appended after
        /// the others, like SetButton.
        /// </summary>
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton(text, handler);
        }

        public void Show()
        {
            ActivityThread.Dialogs.Add(this);
        }

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                return dialog;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    // Stand-in plumbing: the part of Android that starts activities and services, keeps the back stack and runs the UI queue.
    public static class ActivityThread
    {
        static readonly ConcurrentQueue<Action> UiQueue = new ConcurrentQueue<Action>();
        static Thread UiThread;

        public static Assembly App { get; private set; }
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Sounds = new List<string>();
        public static Menu OpenMenu { get; private set; }

        public static Activity Current => Activities.LastOrDefault();
        internal static bool IsUiThread => Thread.CurrentThread == UiThread;

        public static void Launch(Assembly app)
        {
            App = app;
            UiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            Activities.Clear();
            Dialogs.Clear();
            Toasts.Clear();
            Sounds.Clear();
            Android.Media.MediaPlayer.Players = 0;
            Android.Locations.LocationManager.Instance.Clear();
            OpenMenu = null;
            ZXing.Mobile.MobileBarcodeScanner.Active = null;
            while (UiQueue.TryDequeue(out _))
            {
            }
            Type launcher = app.GetTypes().First(Whr => Whr.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Start(new Intent(Application.Context, launcher), null, -1);
            RunPending();
        }

        // as Android's main looper: an await on the UI thread goes on there, after the current call
        class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                ActivityThread.Post(() => d(state));
            }
        }

        public static void Post(Action action)
        {
            UiQueue.Enqueue(action);
        }

        public static void RunPending()
        {
            while (UiQueue.TryDequeue(out Action action))
            {
                action();
            }
        }

        internal static void Start(Intent intent, Activity caller, int requestCode)
        {
            Post(() =>
            {
                Activity below = Current;
                Activity activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Caller = caller;
                activity.RequestCode = requestCode;
                // Starting an activity here drops every open dialog. On Android, a dialog stays
                // with its activity and shows again when that activity returns to the front.
                Dialogs.Clear();
                OpenMenu = null;
                below?.Pause();
                Activities.Add(activity);
                activity.Create();
                activity.Resume();
            });
        }

        internal static void Remove(Activity activity)
        {
            bool top = activity == Current;
            Activities.Remove(activity);
            if (top)
            {
                Dialogs.Clear();
                OpenMenu = null;
                activity.Pause();
                Activity below = Current;
                if (below != null)
                {
                    if (activity.Caller == below && activity.RequestCode >= 0)
                    {
                        below.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                    }
                    below.Resume();
                }
            }
        }

        internal static void StartService(Intent intent)
        {
            Type type = App.GetTypes().FirstOrDefault(Whr => Whr.GetCustomAttribute<ServiceAttribute>() != null
                && Whr.GetCustomAttributes<IntentFilterAttribute>().Any(Flt => Flt.Actions.Contains(intent.Action)));
            if (type != null)
            {
                ((IntentService)Activator.CreateInstance(type, true)).HandleIntent(intent);
            }
        }

        public static void ShowOptionsMenu()
        {
            Menu menu = new Menu();
            if (Current.OnCreateOptionsMenu(menu) && menu.Items.Count > 0)
            {
                OpenMenu = menu;
            }
        }

        public static void ShowContextMenu(View view, int position)
        {
            if (Current.ContextMenuViews.Contains(view))
            {
                Menu menu = new Menu { IsContextMenu = true };
                var info = new AdapterView.AdapterContextMenuInfo(null, position, position);
                Current.OnCreateContextMenu(menu, view, info);
                menu.Items.ForEach(Itm => Itm.MenuInfo = info);
                if (menu.Items.Count > 0)
                {
                    OpenMenu = menu;
                }
            }
        }

        public static void Pick(IMenuItem item)
        {
            Menu menu = OpenMenu;
            OpenMenu = null;
            if (menu.IsContextMenu)
            {
                Current.OnContextItemSelected(item);
            }
            else
            {
                Current.OnOptionsItemSelected(item);
            }
        }

        // back: an open menu or dialog closes first
        public static bool Dismiss()
        {
            bool open = OpenMenu != null || Dialogs.Count > 0;
            if (OpenMenu != null)
            {
                OpenMenu = null;
            }
            else if (Dialogs.Count > 0)
            {
                Dialogs.RemoveAt(Dialogs.Count - 1);
            }
            return open;
        }

        public static void ClickDialogButton(AlertDialog dialog, string text)
        {
            Dialogs.Remove(dialog);
            dialog.Buttons.First(Whr => Whr.Key == text).Value?.Invoke(dialog, new DialogClickEventArgs());
        }

        // the app's Resource.<kind> class (Layout, Id, Menu, Raw, Drawable, String)
        public static Type ResourceClass(string kind)
        {
            return App?.GetTypes().FirstOrDefault(Whr => Whr.Name == kind && Whr.DeclaringType?.Name == "Resource");
        }

        public static string ResourceName(string kind, int id)
        {
            return ResourceClass(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).FirstOrDefault(Whr => (int)Whr.GetValue(null) == id)?.Name;
        }

        public static int ResourceId(string kind, string name)
        {
            object value = ResourceClass(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null);
            return value == null ? 0 : (int)value;
        }
    }
}
