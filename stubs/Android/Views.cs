// Stand-in: plain stand-in of Mono.Android's Android.Views (views, menus, inflaters, window, input methods).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateVisible = 4
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ViewGroup Parent { get; internal set; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool HasFocus { get; private set; }
        public Color BackgroundColor { get; private set; }
        /// <summary>
        /// Always null in this stub; on Android, an attached view gives its window's token.
        /// </summary>
        public object WindowToken => null;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual View FindViewById(int id)
        {
            return Id == id ? this : null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>
        /// Here focus is set on this view only and always succeeds; other views keep their
        /// HasFocus. Android moves focus away from the previously focused view and returns false
        /// when the view cannot take focus.
        /// </summary>
        public bool RequestFocus()
        {
            HasFocus = true;
            return true;
        }

        public void ClearFocus()
        {
            HasFocus = false;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public List<View> Children { get; } = new List<View>();

        public virtual void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public int IndexOfChild(View child)
        {
            return Children.IndexOf(child);
        }

        public override View FindViewById(int id)
        {
            return base.FindViewById(id) ?? Children.Select(Sel => Sel.FindViewById(id)).FirstOrDefault(Whr => Whr != null);
        }
    }

    public class LayoutInflater
    {
        readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater FromContext(Context context)
        {
            return new LayoutInflater(context);
        }

        // reads Resources/layout/<name>.axml at run time, as Android inflates a layout
        public View Inflate(int resource, ViewGroup root)
        {
            string name = ActivityThread.ResourceName("Layout", resource);
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml");
            View view = Create(XDocument.Load(file).Root);
            root?.AddView(view);
            return view;
        }

        View Create(XElement element)
        {
            string name = element.Name.LocalName.Split('.').Last();
            Type type = typeof(View).Assembly.GetTypes().FirstOrDefault(Whr => Whr.Name == name && typeof(View).IsAssignableFrom(Whr))
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            View view = (View)Activator.CreateInstance(type, context);
            view.Id = ParseId(Attr(element, "id"));
            string visibility = Attr(element, "visibility");
            view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (view is TextView textView)
            {
                textView.Text = Attr(element, "text") ?? "";
                textView.Hint = Attr(element, "hint");
            }
            if (view is CompoundButton button)
            {
                button.Checked = Attr(element, "checked") == "true";
            }
            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    group.AddView(Create(child));
                }
            }
            return view;
        }

        internal static string Attr(XElement element, string name)
        {
            return (string)element.Attributes().FirstOrDefault(Whr => Whr.Name.LocalName == name);
        }

        internal static int ParseId(string id)
        {
            if (id == null)
            {
                return -1;
            }
            if (id == "@android:id/list")
            {
                return Android.Resource.Id.List;
            }
            return ActivityThread.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
        }
    }

    public class MenuInflater
    {
        // reads Resources/menu/<name>.xml at run time
        public void Inflate(int menuRes, IMenu menu)
        {
            string name = ActivityThread.ResourceName("Menu", menuRes);
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "menu", name + ".xml");
            foreach (XElement item in XDocument.Load(file).Root.Elements().Where(Whr => Whr.Name.LocalName == "item"))
            {
                int id = LayoutInflater.ParseId(LayoutInflater.Attr(item, "id"));
                menu.Add(0, id, 0, LayoutInflater.Attr(item, "title"));
            }
        }
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        IContextMenuContextMenuInfo MenuInfo { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
    }

    public class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
        public IContextMenuContextMenuInfo MenuInfo { get; set; }
    }

    public class Menu : IContextMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();
        public string HeaderTitle { get; private set; }
        public bool IsContextMenu { get; set; }

        /// <summary>
        /// groupId and order are ignored in this stub, so items keep the order of the Add calls;
        /// Android sorts menu items by their order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            MenuItem item = new MenuItem { ItemId = itemId, Title = title };
            Items.Add(item);
            return item;
        }

        public IContextMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }
    }

    public class Window
    {
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public enum ImeAction
    {
        Unspecified = 0,
        Done = 6
    }

    // no keyboard on the device stand-in: nothing to do
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(object windowToken, HideSoftInputFlags flags)
        {
            return true;
        }
    }
}
