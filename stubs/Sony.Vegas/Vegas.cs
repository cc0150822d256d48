// Stand-in of the host editor's API (namespace Sony.Vegas): the host, its transport, commands, dock views and undo blocks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.Vegas
{
    /// <summary>
    /// The host. The host side (the example program, the tests) makes it, which opens an untitled
    /// project, and opens, saves or replaces projects with OpenProject, SaveProjectAs and NewProject.
    /// </summary>
    public class Vegas
    {
        internal static Vegas Current;
        readonly Dictionary<string, Action> m_commands = new Dictionary<string, Action>();

        public Vegas()
        {
            Current = this;
            Project = new Project(this);
            Transport = new Transport();
            Renderers = new Renderers();
            Transitions = new PlugInNode("Transitions", new[] {
                new PlugInNode("Standard", new[] {
                    new PlugInNode("Cross Fade", new PlugInNode[0], "Default", "Smooth", "Sharp"),
                    new PlugInNode("Dissolve", new PlugInNode[0], "Default", "Additive", "Random"),
                    new PlugInNode("Flash", new PlugInNode[0]),
                    new PlugInNode("Push", new PlugInNode[0], "Push Left", "Push Right", "Push Up") }) });
        }

        public event EventHandler ProjectOpened;
        public event EventHandler ProjectClosed;
        public event EventHandler TrackCountChanged;
        public event EventHandler TrackEventCountChanged;
        public event EventHandler MediaPoolChanged;
        public event EventHandler MarkersChanged;

        internal void OnTrackCountChanged() { Raise(TrackCountChanged); }
        internal void OnTrackEventCountChanged() { Raise(TrackEventCountChanged); }
        internal void OnMediaPoolChanged() { Raise(MediaPoolChanged); }
        internal void OnMarkersChanged() { Raise(MarkersChanged); }

        void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public Project Project { get; private set; }
        public Transport Transport { get; private set; }
        public PlugInNode Transitions { get; private set; }
        public Renderers Renderers { get; private set; }
        public string Version { get { return "Version 11.0 (stand-in)"; } }
        /// <summary>The form of the view docked last (for the host side).</summary>
        public Form DockForm { get; private set; }

        /// <summary>Closes the project and opens a new untitled one.</summary>
        public void NewProject() { ReplaceProject(() => new Project(this)); }

        /// <summary>Closes the project and opens one saved by SaveProjectAs.</summary>
        public void OpenProject(string path) { ReplaceProject(() => Project.Load(path, this)); }

        void ReplaceProject(Func<Project> make)
        {
            Raise(ProjectClosed);
            Project = make();
            Transport = new Transport();
            Raise(ProjectOpened);
        }

        public void SaveProjectAs(string path) { Project.Save(path); }

        public void UpdateUI() { }

        /// <summary>Host side: a command that InvokeCommand runs by name.</summary>
        public void RegisterCommand(string name, Action action) { m_commands[name] = action; }

        public void InvokeCommand(string category, string name)
        {
            Action action;
            if (m_commands.TryGetValue(name, out action))
                action();
        }

        /// <summary>Asks for files and imports the chosen ones into the media pool.</summary>
        public DialogResult OpenFileDialog(string filter, bool multiselect, out string[] files)
        {
            using (var dialog = new System.Windows.Forms.OpenFileDialog { Filter = filter ?? "All files (*.*)|*.*", Multiselect = multiselect })
            {
                DialogResult result = dialog.ShowDialog();
                files = result == DialogResult.OK ? dialog.FileNames : new string[0];
                foreach (string f in files)
                    Project.MediaPool.AddMedia(f);
                return result;
            }
        }

        public RenderStatus Render(RenderArgs args)
        {
            return args.RenderTemplate.Render(Project, args.Start, args.Length, args.OutputFile);
        }

        /// <summary>The whole project, from 0 to the end of its last event.</summary>
        public RenderStatus Render(string outputFile, RenderTemplate template)
        {
            Timecode end = new Timecode(0);
            foreach (Track t in Project.Tracks)
                foreach (TrackEvent e in t.Events)
                    if (e.End > end)
                        end = e.End;
            return template.Render(Project, new Timecode(0), end, outputFile);
        }

        public void ShowError(string message) { MessageBox.Show(message, "Error"); }
        public void ShowError(Exception e) { MessageBox.Show(e.Message, "Error"); }

        /// <summary>Shows the control in a window of its floating size; closing the window raises its Closed event.</summary>
        public void LoadDockView(DockableControl control)
        {
            var form = new Form { Text = control.DisplayName, ClientSize = control.DefaultFloatingSize,
                AutoScaleDimensions = new SizeF(6F, 13F), AutoScaleMode = AutoScaleMode.Font }; // grows with the font as the panel does
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.FormClosed += (s, e) => control.OnClosed();
            DockForm = form;
            form.Show();
        }
    }

    public class Transport
    {
        internal Transport()
        {
            CursorPosition = SelectionStart = SelectionLength = LoopRegionStart = LoopRegionLength = new Timecode(0);
        }

        public Timecode CursorPosition { get; set; }
        public Timecode PlayCursorPosition { get { return CursorPosition; } }
        public Timecode SelectionStart { get; set; }
        public Timecode SelectionLength { get; set; }
        public Timecode LoopRegionStart { get; set; }
        public Timecode LoopRegionLength { get; set; }

        public void ViewCursor(bool center) { }
    }

    /// <summary>
    /// A block that ends with Cancel set takes back the media imported into the pool inside it;
    /// the stand-in rolls nothing else back. The host's change events made inside undo blocks
    /// are raised once, when the outermost block closes.
    /// </summary>
    public class UndoBlock : IDisposable
    {
        static readonly Stack<UndoBlock> s_open = new Stack<UndoBlock>();
        static readonly List<KeyValuePair<Action<Vegas>, Vegas>> s_pending = new List<KeyValuePair<Action<Vegas>, Vegas>>();
        readonly List<KeyValuePair<MediaPool, Media>> m_imported = new List<KeyValuePair<MediaPool, Media>>();

        public UndoBlock(string label) { s_open.Push(this); }

        public bool Cancel { get; set; }

        public void Dispose()
        {
            if (Cancel)
                foreach (var i in m_imported)
                    i.Key.Remove(i.Value);
            s_open.Pop();
            if (s_open.Count > 0)
            {
                if (!Cancel)
                    s_open.Peek().m_imported.AddRange(m_imported);
                return;
            }
            var pending = new List<KeyValuePair<Action<Vegas>, Vegas>>(s_pending);
            s_pending.Clear();
            foreach (var p in pending)
                p.Key(p.Value);
        }

        internal static void Imported(MediaPool pool, Media media)
        {
            if (s_open.Count > 0)
                s_open.Peek().m_imported.Add(new KeyValuePair<MediaPool, Media>(pool, media));
        }

        internal static void Raise(Action<Vegas> raise, Vegas vegas)
        {
            var p = new KeyValuePair<Action<Vegas>, Vegas>(raise, vegas);
            if (s_open.Count == 0)
                raise(vegas);
            else if (!s_pending.Contains(p))
                s_pending.Add(p);
        }
    }

    public enum DockWindowStyle { FixedBottom }

    public class DockableControl : UserControl
    {
        public DockableControl(string name) { Name = name; }

        public string DisplayName { get; set; }
        public event EventHandler Closed;
        public virtual DockWindowStyle DefaultDockWindowStyle { get { return DockWindowStyle.FixedBottom; } }
        public virtual Size DefaultFloatingSize { get { return new Size(640, 480); } }

        internal void OnClosed()
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
    }

    public enum CommandCategory { View, Tools }

    public class CustomCommand
    {
        public CustomCommand(CommandCategory category, string name)
        {
            Name = name;
            DisplayName = name;
        }

        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public event EventHandler Invoked;

        /// <summary>Host side: runs the command as the host's menu would.</summary>
        public void DoInvoke()
        {
            if (Invoked != null)
                Invoked(this, EventArgs.Empty);
        }
    }

    /// <summary>What the host looks for in an extension's assembly.</summary>
    public interface ICustomCommandModule
    {
        void InitializeModule(Vegas vegas);
        ICollection GetCustomCommands();
    }
}
