// Stand-in: plain stand-in of Mono.Android's Android.Widget (text, buttons, lists, spinners, adapters, toasts).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Hint { get; set; }
        public Color? TextColor { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void OnEditorAction(ImeAction action)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(action));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// Clicking leaves Checked unchanged here, unlike Android's CompoundButton, whose click
        /// toggles it; only ToggleButton adds that behaviour.
        /// </summary>
        public bool Checked { get; set; }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
            Click += (sender, e) => Checked = !Checked;
        }
    }

    public class RadioButton : CompoundButton
    {
        /// <summary>
        /// In this stub a click does not check this radio button, whereas on Android clicking
        /// checks it and its RadioGroup unchecks the others.
        /// </summary>
        public RadioButton(Context context) : base(context)
        {
        }
    }

    public class RadioGroup : ViewGroup
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId => Children.Find(Whr => Whr is RadioButton button && button.Checked)?.Id ?? -1;

        public void Check(int id)
        {
            if (id != CheckedRadioButtonId)
            {
                foreach (View child in Children)
                {
                    if (child is RadioButton button)
                    {
                        button.Checked = child.Id == id;
                    }
                }
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public int ImageResource { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : IListAdapter
    {
        public abstract int Count { get; }
        public abstract object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override object GetItem(int position)
        {
            return this[position];
        }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly IList items;

        /// <summary>
        /// textViewResourceId is ignored: each row is a new plain TextView showing ToString(),
        /// where Android inflates that layout and reuses convertView.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            this.context = context;
            items = objects;
        }

        public override int Count => items.Count;

        public override object GetItem(int position)
        {
            return items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return new TextView(context) { Text = items[position].ToString() };
        }

        /// <summary>
        /// This is empty here; Android keeps this layout for the drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        IListAdapter adapter;

        protected AdapterView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                OnAdapterSet();
            }
        }

        public int Count => adapter?.Count ?? 0;

        public object GetItemAtPosition(int position)
        {
            // This throws here when no adapter is set, whereas Android returns null for a missing
            // adapter or a negative position.
            return adapter.GetItem(position);
        }

        protected virtual void OnAdapterSet()
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }

        public class AdapterContextMenuInfo : IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id)
            {
                TargetView = targetView;
                Position = position;
                Id = id;
            }

            public View TargetView { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }
    }

    public class Spinner : AdapterView
    {
        int delivered = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition { get; private set; } = -1;
        public object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? GetItemAtPosition(SelectedItemPosition) : null;

        // as Android, the selection is delivered after the current call, once for each change
        protected override void OnAdapterSet()
        {
            delivered = -1;
            SetSelection(Count > 0 ? 0 : -1);
        }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ActivityThread.Post(() =>
            {
                if (SelectedItemPosition != delivered && SelectedItemPosition >= 0)
                {
                    delivered = SelectedItemPosition;
                    // The id passed is the position, where Android passes the adapter's getItemId;
                    // the two agree for ArrayAdapter.
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, delivered, delivered));
                }
            });
        }
    }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            ActivityThread.Toasts.Add(text);
        }
    }
}
