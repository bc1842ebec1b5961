// Stand-in of the Android host: Android.App (activities, dialogs), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        static readonly Application context = new Application();
        public static Context Context => context;
    }

    public class Activity : Context
    {
        internal View ContentView;
        internal bool Finished;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal readonly List<int> PendingResults = new List<int>();

        public Activity() { }

        internal string Label
        {
            get
            {
                var a = GetType().GetCustomAttribute<ActivityAttribute>();
                return a?.Label ?? GetType().Name;
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public LayoutInflater LayoutInflater => LayoutInflater.FromContext(this);

        public void SetContentView(int layoutResID)
        {
            ContentView = Android.Host.Layouts.Inflate(this, layoutResID);
        }

        public T FindViewById<T>(int id) where T : View => (T)ContentView?.Find(id);

        public void StartActivity(Intent intent) => ActivityStack.Launch(this, intent.Component, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.Launch(this, intent.Component, requestCode);

        /// <summary>Closes this screen; the one below comes back (and gets OnActivityResult if it asked for one).</summary>
        public void Finish() => ActivityStack.Finish(this);

        /// <summary>Closes this screen and every screen below it.</summary>
        public void FinishAffinity() => ActivityStack.FinishAffinity(this);

        public void RunOnUiThread(Action action) => Android.Host.UiLoop.RunOnUiThread(action);
    }

    /// <summary>The task's back stack: the last one is on screen.</summary>
    internal static class ActivityStack
    {
        internal static readonly List<Activity> Stack = new List<Activity>();

        internal static Activity Top => Stack.Count == 0 ? null : Stack[Stack.Count - 1];

        internal static Activity Launch(Activity caller, Type type, int requestCode)
        {
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
                throw new ArgumentException("Not an activity: " + type);
            var act = (Activity)Activator.CreateInstance(type);
            if (requestCode >= 0) { act.Caller = caller; act.RequestCode = requestCode; }
            Stack.Add(act);
            // In this stub an exception from OnCreate is only reported and the activity stays on
            // the stack, whereas Android stops the app on an uncaught exception.
            try { act.PerformCreate(); }
            catch (Exception e) { Android.Host.Device.ReportError(e); }
            return act;
        }

        internal static void Finish(Activity act)
        {
            if (act.Finished) return;
            act.Finished = true;
            Stack.Remove(act);
            Android.Host.Screens.CloseOwnedBy(act);
            if (act.Caller != null) act.Caller.PendingResults.Add(act.RequestCode);
            // Results reach the caller when it is back on top (so an activity that finishes and
            // starts another at once leaves the caller waiting until that one closes too).
            Android.Host.UiLoop.Enqueue(DeliverResults);
        }

        internal static void FinishAffinity(Activity act)
        {
            int i = Stack.IndexOf(act);
            var closing = i < 0 ? new List<Activity> { act } : Stack.Take(i + 1).ToList();
            foreach (var a in closing)
            {
                a.Finished = true;
                a.PendingResults.Clear();
                Stack.Remove(a);
                Android.Host.Screens.CloseOwnedBy(a);
            }
            Android.Host.UiLoop.Enqueue(DeliverResults);
        }

        internal static void CloseAll()
        {
            foreach (var a in Stack) { a.Finished = true; a.PendingResults.Clear(); }
            Stack.Clear();
            Android.Host.Screens.CloseAll();
        }

        static void DeliverResults()
        {
            var top = Top;
            if (top == null) return;
            while (top.PendingResults.Count > 0 && Top == top)
            {
                int code = top.PendingResults[0];
                top.PendingResults.RemoveAt(0);
                // Every result arrives as Canceled with null data, since this stub has no
                // SetResult; Android passes the code and Intent the closed activity set, Canceled
                // only by default.
                top.PerformActivityResult(code, Result.Canceled, null);
            }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Context Context;
        internal View ContentView;
        internal bool Showing;
        internal Activity Owner;

        public Dialog(Context context) { Context = context; }

        public Window Window { get; } = new Window();

        public void SetContentView(int layoutResID)
        {
            ContentView = Android.Host.Layouts.Inflate(Context, layoutResID);
        }

        public T FindViewById<T>(int id) where T : View => (T)ContentView?.Find(id);

        public void Show()
        {
            if (Showing) return;
            Showing = true;
            Android.Host.Screens.ShowDialog(this);
        }

        public void Dismiss()
        {
            if (!Showing) return;
            Showing = false;
            Android.Host.Screens.CloseDialog(this);
        }
    }

    public class AlertDialog : Dialog
    {
        internal string Title, Message;
        /// <summary>Buttons in the order they show: negative, positive.</summary>
        internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal readonly List<int> ButtonWhich = new List<int>();

        AlertDialog(Context context) : base(context) { }

        internal void Press(int index)
        {
            var handler = Buttons[index].Value;
            try { handler?.Invoke(this, new DialogClickEventArgs(ButtonWhich[index])); }
            finally { Dismiss(); }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            View view;
            KeyValuePair<string, EventHandler<DialogClickEventArgs>>? negative, positive;

            public Builder(Context context) { this.context = context; }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            { positive = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler); return this; }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            { negative = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler); return this; }

            public AlertDialog Create()
            {
                var d = new AlertDialog(context) { Title = title, Message = message, ContentView = view };
                // DialogInterface.BUTTON_NEGATIVE = -2, BUTTON_POSITIVE = -1
                if (negative.HasValue) { d.Buttons.Add(negative.Value); d.ButtonWhich.Add(-2); }
                if (positive.HasValue) { d.Buttons.Add(positive.Value); d.ButtonWhich.Add(-1); }
                return d;
            }
        }
    }
}
