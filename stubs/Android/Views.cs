// Stand-in of the Android host: Android.Views (view tree, inflater, events), written from the app's calls.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Mask = 0xff,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float x;
        internal MotionEvent(MotionEventActions action, float x) { Action = action; this.x = x; }
        public MotionEventActions Action { get; }
        public float GetX() => x;
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public sealed class Window : Java.Lang.Object
    {
        internal SoftInput SoftInputMode;
        internal Window() { }
        public void SetSoftInputMode(SoftInput mode) { SoftInputMode = mode; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        internal readonly Context Context;
        internal int Id;
        /// <summary>The id name from the layout (android:id="@+id/x"), for the screen and the console.</summary>
        internal string IdName;
        internal ViewGroup ParentView;
        internal Android.Graphics.Color? BackgroundColor;

        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public bool Enabled { get; set; } = true;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        public class LongClickEventArgs : EventArgs
        {
            internal LongClickEventArgs(bool handled) { Handled = handled; }
            internal bool Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            internal TouchEventArgs(MotionEvent e) { Event = e; }
            public MotionEvent Event { get; }
        }

        public void SetBackgroundColor(Android.Graphics.Color color) { BackgroundColor = color; }

        /// <summary>Queues the action on the UI thread.</summary>
        public bool Post(Action action)
        {
            // Android keeps an action posted to a view that is not yet attached until the view is
            // attached. This stub always queues the action on the UI loop at once and always
            // returns true.
            Android.Host.UiLoop.Enqueue(action);
            return true;
        }

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal View Find(int id)
        {
            if (Id == id && id != 0) return this;
            foreach (var c in Children)
            {
                var v = c.Find(id);
                if (v != null) return v;
            }
            return null;
        }

        internal View FindByName(string name)
        {
            if (IdName == name) return this;
            foreach (var c in Children)
            {
                var v = c.FindByName(name);
                if (v != null) return v;
            }
            return null;
        }

        internal virtual IEnumerable<View> Children => Array.Empty<View>();

        /// <summary>Shown unless it or one of its parents is Gone or Invisible.</summary>
        internal bool IsShown => Visibility == ViewStates.Visible && (ParentView == null || ParentView.IsShown);

        internal bool HasClick => Click != null;

        internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        internal void PerformLongClick() => LongClick?.Invoke(this, new LongClickEventArgs(true));

        /// <summary>What the screen shows after the id and type: text, checked state, ...</summary>
        internal virtual string Describe() => "";
    }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        internal void AddChild(View v)
        {
            v.ParentView = this;
            children.Add(v);
        }

        internal override IEnumerable<View> Children => children;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View v = Android.Host.Layouts.Inflate(context, resource);
            // When attachToRoot is false, this stub ignores the root, while Android still uses it
            // to build the inflated view's layout parameters.
            if (root != null && attachToRoot)
            {
                root.AddChild(v);
                return root;
            }
            return v;
        }
    }
}
