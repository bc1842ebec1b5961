// Stand-in of the Android host: Android.Widget and Android.Webkit, written from the app's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }

        /// <summary>
        /// Context and duration are ignored here. Show only prints the text once, while Android
        /// displays the toast on screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Android.Host.Device.Print("Toast: " + text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        internal string Hint;
        internal bool SingleLine;

        public void SetSingleLine(bool singleLine) { SingleLine = singleLine; }

        internal override string Describe()
        {
            string s = Android.Host.Screens.Quote(Text);
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Hint)) s += " (dica: " + Hint + ")";
            return s;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        protected CompoundButton(Context context) : base(context) { }

        public bool Checked { get; set; }

        /// <summary>A tap toggles the state, then the click listeners run.</summary>
        internal override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        internal Android.Graphics.Bitmap Bitmap;
        public ImageView(Context context) : base(context) { }

        public void SetImageBitmap(Android.Graphics.Bitmap bm) { Bitmap = bm; }

        /// <summary>Drawing a recycled bitmap throws, as Android's Canvas does.</summary>
        internal override string Describe()
        {
            if (Bitmap != null && Bitmap.IsRecycled) throw new InvalidOperationException("Canvas: trying to use a recycled bitmap " + Bitmap);
            return Bitmap == null ? "(sem imagem)" : "(imagem " + Bitmap.Width + "x" + Bitmap.Height + ")";
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public int Max { get; set; } = 100;
        /// <summary>
        /// Setting Progress stores any value in this stub, while Android clamps it to the bar's
        /// range. Only IncrementProgressBy clamps here: 95 plus 10 with Max 100 gives 100.
        /// </summary>
        public int Progress { get; set; }

        public void IncrementProgressBy(int diff) { Progress = Math.Max(0, Math.Min(Max, Progress + diff)); }

        internal override string Describe() => Progress + "/" + Max;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context) { }
    }

    /// <summary>Starts on today's date; the console sets it with `type ID yyyy-MM-dd` (or dd/MM/yyyy).</summary>
    public class DatePicker : View
    {
        internal DateTime Date = DateTime.Today;
        public DatePicker(Context context) : base(context) { }

        public int DayOfMonth => Date.Day;
        /// <summary>0-based, as in Java.</summary>
        public int Month => Date.Month - 1;
        public int Year => Date.Year;

        internal override string Describe() => Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            { Parent = parent; View = view; Position = position; Id = id; }
            internal readonly AdapterView Parent;
            internal readonly View View;
            public int Position { get; }
            internal readonly long Id;
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            internal ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            internal bool Handled;
            internal readonly AdapterView Parent;
            internal readonly View View;
            public int Position { get; }
            internal readonly long Id;
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public BaseAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal int RowCount => Adapter == null ? 0 : Adapter.Count;

        /// <summary>Builds row <paramref name="position"/> through the adapter, as the list does when it shows it.</summary>
        internal View Row(int position)
        {
            if (position < 0 || position >= RowCount)
                throw new ArgumentException("A lista " + (IdName ?? "?") + " não tem a linha " + position + " (tem " + RowCount + ")");
            // convertView is always null here, so the adapter builds a fresh row on every call,
            // while Android may pass back a recycled row for the adapter to reuse.
            View row = Adapter.GetView(position, null, this);
            if (row != null) row.ParentView = this;
            return row;
        }

        internal void PerformItemClick(int position)
        {
            View row = Row(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, Adapter.GetItemId(position)));
        }

        internal void PerformItemLongClick(int position)
        {
            View row = Row(position);
            ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(true, this, row, position, Adapter.GetItemId(position)));
        }

        internal override string Describe() => "(" + RowCount + (RowCount == 1 ? " linha)" : " linhas)");
    }

    public class PopupMenu : Java.Lang.Object
    {
        internal readonly Context Context;
        internal readonly View Anchor;
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public PopupMenu(Context context, View anchor) { Context = context; Anchor = anchor; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public class MenuItemClickEventArgs : EventArgs
        {
            internal MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            internal bool Handled;
            public IMenuItem Item { get; }
        }

        internal sealed class MenuItem : IMenuItem
        {
            public int ItemId { get; internal set; }
            internal string IdName;
            internal string Title;
        }

        /// <summary>Adds the items of Resources/menu/&lt;name&gt;.xml.</summary>
        public void Inflate(int menuRes) => Items.AddRange(Android.Host.Layouts.InflateMenu(menuRes));

        public void Show()
        {
            Android.Host.Screens.ShowPopup(this);
        }

        internal void Dismiss() => Android.Host.Screens.ClosePopup(this);

        internal void PerformItemClick(MenuItem item)
        {
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }
        /// <summary>
        /// AllowContentAccess starts false in this stub, while Android's WebSettings allows content
        /// access by default.
        /// </summary>
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
    }

    public class WebView : View
    {
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
    }
}
