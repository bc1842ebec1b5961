// Stand-in of the Android host: the device itself (UI thread, layouts, screen, console and the start command).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// The device console. Everything the device shows goes through <see cref="Print"/>; commands are
    /// run on the caller's thread, which acts as the UI thread, and the UI queue is pumped after each.
    /// </summary>
    public static class Device
    {
        public static StringBuilder Log { get; } = new StringBuilder();

        public static void ClearLog() { lock (Log) Log.Clear(); }

        public static void Print(string line)
        {
            lock (Log)
            {
                Console.Out.WriteLine(line);
                Log.AppendLine(line);
            }
        }

        /// <summary>The activity on screen (null when the app is closed).</summary>
        public static Activity Current => ActivityStack.Top;

        /// <summary>Closes any open activities and starts this one as the bottom of a new stack.</summary>
        public static Activity Start(Type activityType)
        {
            Activity started = null;
            UiLoop.Execute(() =>
            {
                ActivityStack.CloseAll();
                UiLoop.Reset();
                started = ActivityStack.Launch(null, activityType, -1);
            });
            return started;
        }

        /// <summary>The text of the current screen.</summary>
        public static string Screen() => Screens.Render();

        /// <summary>
        /// One console command: click ID, longclick ID, type ID TEXT, check ID, item ID N, longitem ID N,
        /// dialog BUTTON-TEXT, menu ITEM-ID, back, quit. A bad command throws ArgumentException; an
        /// exception of the app's own handlers is printed as "Erro: ...".
        /// </summary>
        public static void Run(string command)
        {
            string line = (command ?? "").Trim();
            string verb = line, rest = "";
            int sp = line.IndexOf(' ');
            if (sp >= 0) { verb = line.Substring(0, sp); rest = line.Substring(sp + 1).Trim(); }

            Action action;
            switch (verb.ToLowerInvariant())
            {
                case "click":
                    {
                        var v = Target<View>(rest, "click");
                        action = v.PerformClick;
                        break;
                    }
                case "longclick":
                    {
                        var v = Target<View>(rest, "longclick");
                        action = v.PerformLongClick;
                        break;
                    }
                case "type":
                    {
                        string id = rest, text = "";
                        int p = rest.IndexOf(' ');
                        if (p >= 0) { id = rest.Substring(0, p); text = rest.Substring(p + 1); }
                        var v = Target<View>(id, "type");
                        if (v is TextView tv) action = () => tv.Text = text;
                        else if (v is DatePicker dp)
                        {
                            if (!DateTime.TryParseExact(text.Trim(), new[] { "yyyy-MM-dd", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                                throw new ArgumentException("Data inválida para " + id + ": \"" + text + "\" (use aaaa-mm-dd ou dd/mm/aaaa)");
                            action = () => dp.Date = d;
                        }
                        else throw new ArgumentException(id + " (" + v.GetType().Name + ") não aceita texto");
                        break;
                    }
                case "check":
                    {
                        var v = Target<View>(rest, "check");
                        if (!(v is CompoundButton cb)) throw new ArgumentException(rest + " (" + v.GetType().Name + ") não é uma caixa de marcar");
                        action = cb.PerformClick;
                        break;
                    }
                case "item":
                case "longitem":
                    {
                        string[] a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (a.Length != 2 || !int.TryParse(a[1], out int n))
                            throw new ArgumentException("Uso: " + verb + " ID N");
                        var v = Target<View>(a[0], verb);
                        if (!(v is ListView lv)) throw new ArgumentException(a[0] + " (" + v.GetType().Name + ") não é uma lista");
                        if (n < 0 || n >= lv.RowCount) throw new ArgumentException("A lista " + a[0] + " não tem a linha " + n + " (tem " + lv.RowCount + ")");
                        if (verb.ToLowerInvariant() == "item") action = () => lv.PerformItemClick(n);
                        else action = () => lv.PerformItemLongClick(n);
                        break;
                    }
                case "dialog":
                    action = DialogButton(rest);
                    break;
                case "menu":
                    {
                        var menu = Screens.TopPopup ?? throw new ArgumentException("Nenhum menu aberto");
                        var item = menu.Items.FirstOrDefault(i => i.IdName == rest)
                                   ?? menu.Items.FirstOrDefault(i => string.Equals(i.Title, rest, StringComparison.OrdinalIgnoreCase))
                                   ?? throw new ArgumentException("O menu não tem o item " + rest);
                        action = () => menu.PerformItemClick(item);
                        break;
                    }
                case "back":
                    {
                        var menu = Screens.TopPopup;
                        var dialog = Screens.TopDialog;
                        if (menu != null) action = menu.Dismiss;
                        else if (dialog != null) action = dialog.Dismiss;
                        else
                        {
                            var act = Current ?? throw new ArgumentException("Nenhuma tela aberta");
                            action = act.Finish;
                        }
                        break;
                    }
                case "quit":
                    action = ActivityStack.CloseAll;
                    break;
                default:
                    throw new ArgumentException("Comando desconhecido: \"" + line + "\" (use click, longclick, type, check, item, longitem, dialog, menu, back, quit)");
            }
            UiLoop.Execute(() =>
            {
                try { action(); }
                catch (Exception e) { ReportError(e); }
            });
        }

        static Action DialogButton(string text)
        {
            var dialog = Screens.TopDialog ?? throw new ArgumentException("Nenhum diálogo aberto");
            string want = text.Trim();
            if (dialog is AlertDialog ad)
            {
                for (int i = 0; i < ad.Buttons.Count; i++)
                {
                    if (string.Equals((ad.Buttons[i].Key ?? "").Trim(), want, StringComparison.OrdinalIgnoreCase))
                    {
                        int index = i;
                        return () => ad.Press(index);
                    }
                }
            }
            var view = Screens.Walk(dialog.ContentView)
                .OfType<TextView>()
                .FirstOrDefault(v => (v is Button || v.HasClick) && v.IsShown && string.Equals((v.Text ?? "").Trim(), want, StringComparison.OrdinalIgnoreCase));
            if (view == null) throw new ArgumentException("O diálogo não tem o botão \"" + want + "\"");
            if (!view.Enabled) throw new ArgumentException("O botão \"" + want + "\" está desabilitado");
            return view.PerformClick;
        }

        /// <summary>The view with this id name: in the open dialog first, then in the current screen.</summary>
        static T Target<T>(string idName, string verb) where T : View
        {
            if (string.IsNullOrWhiteSpace(idName)) throw new ArgumentException("Uso: " + verb + " ID");
            View found = Screens.TopDialog?.ContentView?.FindByName(idName) ?? Current?.ContentView?.FindByName(idName);
            if (found == null) throw new ArgumentException("Id desconhecido nesta tela: " + idName);
            if (!found.IsShown) throw new ArgumentException(idName + " não está visível");
            if (!found.Enabled) throw new ArgumentException(idName + " está desabilitado");
            if (!(found is T t)) throw new ArgumentException(idName + " é " + found.GetType().Name);
            // A touch outside an open popup menu closes it.
            Screens.TopPopup?.Dismiss();
            return t;
        }

        /// <summary>Prints an exception that escaped the app's code (the device would crash; here it goes on).</summary>
        internal static void ReportError(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            Print("Erro: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        /// <summary>
        /// The start command: loads the app (args[0], or DaltaTro.dll beside this program), starts its
        /// MainLauncher activity and then runs the commands read from standard input, one a line.
        /// </summary>
        public static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0]
                : Path.Combine(Path.GetDirectoryName(typeof(Device).Assembly.Location), "DaltaTro.dll");
            Assembly app;
            try { app = Assembly.LoadFrom(Path.GetFullPath(path)); }
            catch (Exception e)
            {
                Console.Error.WriteLine("Não foi possível carregar o app " + path + ": " + e.Message);
                return 2;
            }
            Type main = Layouts.TypesOf(app).FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (main == null)
            {
                Console.Error.WriteLine("Nenhuma atividade com MainLauncher = true em " + path);
                return 2;
            }

            Console.OutputEncoding = new UTF8Encoding(false);
            Console.InputEncoding = new UTF8Encoding(false);
            Start(main);
            Print(Screen());
            bool echo = Console.IsInputRedirected;
            string line;
            while (Current != null && (line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (echo) Print("> " + line);
                if (line == "quit") { Run("quit"); break; }
                try { Run(line); }
                catch (ArgumentException e) { Print("Erro: " + e.Message); }
                catch (Exception e) { ReportError(e); }
                Print(Screen());
            }
            if (Current == null) Print("(app fechado)");
            ActivityStack.CloseAll();
            return 0;
        }
    }

    /// <summary>The UI thread's SynchronizationContext: Post queues the work for the pump.</summary>
    internal sealed class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => UiLoop.Enqueue(() => d(state));
        public override void OperationStarted() => UiLoop.OperationStarted();
        public override void OperationCompleted() => UiLoop.OperationCompleted();
        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>
    /// The UI thread: the thread that runs a console command (or Start) is the UI thread for it; work
    /// posted from elsewhere (RunOnUiThread, View.Post, await continuations, Handler messages) waits in
    /// a queue that is pumped until it is empty and no async void operation is outstanding.
    /// </summary>
    internal static class UiLoop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly UiContext context = new UiContext();
        static int outstanding;
        internal static Thread UiThread;
        internal static TimeSpan Timeout = TimeSpan.FromSeconds(60);

        internal static void Enqueue(Action a)
        {
            lock (gate) { queue.Enqueue(a); Monitor.PulseAll(gate); }
        }

        /// <summary>
        /// With no command or Start running yet (UiThread null), the action runs at once on the
        /// caller's thread. Android always has a main thread, so there such work would be posted to
        /// it instead.
        /// </summary>
        internal static void RunOnUiThread(Action a)
        {
            if (UiThread == null || Thread.CurrentThread == UiThread) a();
            else Enqueue(a);
        }

        /// <summary>Drops work left over from screens that are gone (a new start begins clean).</summary>
        internal static void Reset()
        {
            lock (gate) { queue.Clear(); outstanding = 0; }
        }

        internal static void OperationStarted() { lock (gate) outstanding++; }

        internal static void OperationCompleted()
        {
            lock (gate) { if (outstanding > 0) outstanding--; Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the action as the UI thread, then pumps the queue.</summary>
        internal static void Execute(Action a)
        {
            var previousThread = UiThread;
            var previousContext = SynchronizationContext.Current;
            UiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                a();
                Pump();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                UiThread = previousThread ?? UiThread;
            }
        }

        /// <summary>
        /// Unlike Android's Looper, which runs for the life of the process, this pump returns once
        /// the queue is empty and no async void operation is outstanding, or when Timeout runs out.
        /// Work posted after it returns waits in the queue until the next Execute pumps it.
        /// </summary>
        static void Pump()
        {
            DateTime deadline = DateTime.UtcNow + Timeout;
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (queue.Count == 0)
                    {
                        if (outstanding <= 0) return;
                        TimeSpan left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            // After the timeout the count starts over at zero. A completion that
                            // arrives later is ignored, because OperationCompleted never lets the
                            // count go below zero.
                            outstanding = 0;   // give up on them; a late completion is not counted
                            Device.Print("(tempo esgotado: operações do app ainda em andamento)");
                            return;
                        }
                        Monitor.Wait(gate, left);
                    }
                    next = queue.Dequeue();
                }
                try { next(); }
                catch (Exception e) { Device.ReportError(e); }
            }
        }
    }

    /// <summary>Builds views from Resources/layout/*.axml and menus from Resources/menu/*.xml.</summary>
    internal static class Layouts
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static Type resource;

        internal static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch { return Enumerable.Empty<Type>(); }
        }

        /// <summary>The app's generated class Resource (with its nested Layout, Id, Menu).</summary>
        static Type Resource
        {
            get
            {
                if (resource != null) return resource;
                var candidates = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a != typeof(Layouts).Assembly && !a.IsDynamic)
                    .SelectMany(TypesOf)
                    .Where(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                    .ToList();
                resource = candidates.FirstOrDefault(t => t.FullName == "DaltaTro.Resource") ?? candidates.FirstOrDefault();
                if (resource == null) throw new InvalidOperationException("The app's Resource class (with Layout) is not loaded");
                return resource;
            }
        }

        static IEnumerable<FieldInfo> Constants(string kind)
        {
            var t = Resource.GetNestedType(kind);
            if (t == null) return Enumerable.Empty<FieldInfo>();
            return t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral || f.IsInitOnly);
        }

        static string NameOf(string kind, int value)
        {
            var f = Constants(kind).FirstOrDefault(x => Convert.ToInt32(x.GetValue(null)) == value);
            if (f == null) throw new ArgumentException("No Resource." + kind + " has the value 0x" + value.ToString("x8"));
            return f.Name;
        }

        static int IdOf(string name)
        {
            var f = Constants("Id").FirstOrDefault(x => x.Name == name);
            return f == null ? 0 : Convert.ToInt32(f.GetValue(null));
        }

        static string FindFile(string folder, string name, string ext)
        {
            var dirs = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            string loc = Resource.Assembly.Location;
            if (!string.IsNullOrEmpty(loc)) dirs.Add(Path.GetDirectoryName(loc));
            foreach (var d in dirs)
            {
                string dir = Path.Combine(d, "Resources", folder);
                string p = Path.Combine(dir, name + ext);
                if (File.Exists(p)) return p;
                if (Directory.Exists(dir))
                {
                    var m = Directory.GetFiles(dir, "*" + ext).FirstOrDefault(f => string.Equals(Path.GetFileName(f), name + ext, StringComparison.OrdinalIgnoreCase));
                    if (m != null) return m;
                }
            }
            throw new FileNotFoundException("Layout resource not found: Resources/" + folder + "/" + name + ext + " (looked in " + string.Join(", ", dirs) + ")");
        }

        static XmlElement Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc.DocumentElement;
        }

        static string Attr(XmlElement e, string name)
        {
            var a = e.GetAttributeNode(name, AndroidNs);
            return a?.Value;
        }

        static string IdName(string value)
        {
            if (value == null) return null;
            int slash = value.IndexOf('/');
            return slash >= 0 ? value.Substring(slash + 1) : value;
        }

        internal static View Inflate(Context context, int layoutId)
        {
            string name = NameOf("Layout", layoutId);
            // The layout is read as an .axml file from a Resources/layout folder beside the
            // program or the app at run time. Android instead inflates the compiled resource
            // packed with the app.
            return Build(context, Load(FindFile("layout", name, ".axml")));
        }

        static Type ViewType(string name)
        {
            Assembly self = typeof(Layouts).Assembly;
            if (name.Contains('.'))
            {
                var t = self.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
                if (t != null) return t;
            }
            else
            {
                foreach (var ns in new[] { "Android.Widget.", "Android.Webkit.", "Android.Views." })
                {
                    var t = self.GetType(ns + name);
                    if (t != null) return t;
                }
            }
            throw new InvalidOperationException("Unknown view type in layout: " + name);
        }

        static View Build(Context context, XmlElement e)
        {
            Type type = ViewType(e.Name);
            if (!typeof(View).IsAssignableFrom(type)) throw new InvalidOperationException(e.Name + " is not a view");
            var view = (View)Activator.CreateInstance(type, context);

            string id = IdName(Attr(e, "id"));
            // An id name with no matching constant in Resource.Id leaves the view's Id at 0, but
            // it can still be found by its IdName.
            if (id != null) { view.IdName = id; view.Id = IdOf(id); }
            string text = Attr(e, "text");
            if (text != null && view is TextView tv) tv.Text = text;
            string hint = Attr(e, "hint");
            if (hint != null && view is TextView th) th.Hint = hint;
            string check = Attr(e, "checked");
            // Only the exact value "true" checks the box; any other value, such as "True", leaves
            // it unchecked.
            if (check != null && view is CompoundButton cb) cb.Checked = check == "true";
            switch (Attr(e, "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (Attr(e, "enabled") == "false") view.Enabled = false;

            foreach (XmlNode n in e.ChildNodes)
            {
                if (!(n is XmlElement child)) continue;
                if (!(view is ViewGroup group)) throw new InvalidOperationException(e.Name + " cannot hold child views");
                group.AddChild(Build(context, child));
            }
            return view;
        }

        /// <summary>
        /// Only the root's direct item elements become menu items, so items nested in a group
        /// element are skipped, whereas Android's menu inflater includes them. Titles are used as
        /// written and are not resolved from string resources.
        /// </summary>
        internal static List<PopupMenu.MenuItem> InflateMenu(int menuId)
        {
            string name = NameOf("Menu", menuId);
            var root = Load(FindFile("menu", name, ".xml"));
            var items = new List<PopupMenu.MenuItem>();
            foreach (XmlNode n in root.ChildNodes)
            {
                if (!(n is XmlElement e) || e.Name != "item") continue;
                string id = IdName(Attr(e, "id"));
                items.Add(new PopupMenu.MenuItem { IdName = id, ItemId = id == null ? 0 : IdOf(id), Title = Attr(e, "title") ?? "" });
            }
            return items;
        }
    }

    /// <summary>What is on screen: the top activity, its open dialogs and popup menu, rendered as text.</summary>
    internal static class Screens
    {
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<PopupMenu> popups = new List<PopupMenu>();

        static bool OnTop(Activity owner) => owner == null || owner == ActivityStack.Top;

        internal static Dialog TopDialog => dialogs.LastOrDefault(d => OnTop(d.Owner));
        internal static PopupMenu TopPopup => popups.LastOrDefault(p => OnTop(p.Context as Activity));

        internal static void ShowDialog(Dialog d)
        {
            d.Owner = d.Context as Activity ?? ActivityStack.Top;
            dialogs.Add(d);
            if (d is AlertDialog ad)
            {
                var sb = new StringBuilder("Diálogo: ");
                sb.Append(ad.Title ?? "");
                if (!string.IsNullOrEmpty(ad.Message)) sb.Append(" - ").Append(ad.Message);
                foreach (var b in ad.Buttons) sb.Append(" [").Append((b.Key ?? "").Trim()).Append("]");
                Device.Print(sb.ToString());
            }
            else Device.Print("Diálogo aberto");
        }

        internal static void CloseDialog(Dialog d)
        {
            dialogs.Remove(d);
            d.Showing = false;
        }

        internal static void ShowPopup(PopupMenu m)
        {
            if (!popups.Contains(m)) popups.Add(m);
            Device.Print("Menu: " + string.Join(" | ", m.Items.Select(i => i.Title)));
        }

        internal static void ClosePopup(PopupMenu m) => popups.Remove(m);

        internal static void CloseOwnedBy(Activity a)
        {
            foreach (var d in dialogs.Where(x => x.Owner == a).ToList()) CloseDialog(d);
            popups.RemoveAll(p => p.Context == a);
        }

        internal static void CloseAll()
        {
            foreach (var d in dialogs.ToList()) CloseDialog(d);
            popups.Clear();
        }

        internal static string Quote(string s) => "\"" + (s ?? "") + "\"";

        internal static IEnumerable<View> Walk(View v)
        {
            if (v == null) yield break;
            yield return v;
            foreach (var c in v.Children)
                foreach (var x in Walk(c)) yield return x;
        }

        internal static string Render()
        {
            var sb = new StringBuilder();
            var act = ActivityStack.Top;
            if (act == null) return "(nenhuma tela aberta)";
            sb.AppendLine(act.Label);
            RenderTree(sb, act.ContentView, "");

            var menu = TopPopup;
            var dialog = TopDialog;
            if (dialog != null)
            {
                var ad = dialog as AlertDialog;
                sb.AppendLine("--- Diálogo" + (string.IsNullOrEmpty(ad?.Title) ? "" : ": " + ad.Title) + " ---");
                if (!string.IsNullOrEmpty(ad?.Message)) sb.AppendLine(ad.Message);
                RenderTree(sb, dialog.ContentView, "");
                if (ad != null && ad.Buttons.Count > 0)
                    sb.AppendLine(string.Join(" ", ad.Buttons.Select(b => "[" + (b.Key ?? "").Trim() + "]")));
            }
            if (menu != null)
            {
                sb.AppendLine("--- Menu ---");
                foreach (var i in menu.Items) sb.AppendLine((i.IdName ?? "-") + " " + Quote(i.Title));
            }
            return sb.ToString().TrimEnd('\r', '\n');
        }

        static void RenderTree(StringBuilder sb, View v, string indent)
        {
            // Gone and invisible views are left out, together with all their children.
            if (v == null || v.Visibility != ViewStates.Visible) return;
            bool container = v is ViewGroup && !(v is ListView);
            if (!container || v.IdName != null)
            {
                string line = indent + (v.IdName ?? "-") + " " + v.GetType().Name;
                string d = v.Describe();
                if (d.Length > 0) line += " " + d;
                if (!v.Enabled) line += " (desabilitado)";
                sb.AppendLine(line);
            }
            if (v is ListView lv)
            {
                for (int i = 0; i < lv.RowCount; i++)
                    sb.AppendLine(indent + "  " + i + ": " + RowText(lv, i));
                return;
            }
            foreach (var c in v.Children) RenderTree(sb, c, indent);
        }

        static string RowText(ListView lv, int position)
        {
            View row;
            try { row = lv.Row(position); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                return "(erro: " + e.Message + ")";
            }
            if (row == null) return "(linha nula)";
            var texts = new List<string>();
            Collect(row, texts);
            return string.Join(" | ", texts);
        }

        static void Collect(View v, List<string> texts)
        {
            if (v.Visibility != ViewStates.Visible) return;
            if (v is CompoundButton cb) texts.Add((cb.Checked ? "[x] " : "[ ] ") + cb.Text);
            else if (v is TextView tv) texts.Add(tv.Text ?? "");
            foreach (var c in v.Children) Collect(c, texts);
        }
    }
}
