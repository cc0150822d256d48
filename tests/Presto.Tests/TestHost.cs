using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sony.Vegas;

namespace Presto.Tests
{
    /// <summary>
    /// The host's part in the tests: start the panel as the host does, close the dialogs it opens
    /// (keeping their text), and reach the wizard's events as its buttons would.
    /// </summary>
    static class TestHost
    {
        /// <summary>Text of every dialog closed so far: its title, its controls' texts and a message box's message.</summary>
        public static readonly List<string> Dialogs = new List<string>();
        /// <summary>How the next dialogs are answered; Cancel unless a test says otherwise.</summary>
        public static Func<Form, DialogResult> Answer = f => DialogResult.Cancel;
        static Timer s_timer;

        public static void CloseDialogs()
        {
            if (s_timer != null)
                return;
            s_timer = new Timer { Interval = 100 };
            s_timer.Tick += (s, e) => {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Modal && f.Visible) {
                        Dialogs.Add(TextOf(f));
                        f.DialogResult = Answer(f);
                    }
            };
            s_timer.Start();
        }

        /// <summary>Answers the host's open dialog as its Open button does: the names are kept, closing is no Cancel.</summary>
        public static DialogResult PickFiles(Form f, string[] files)
        {
            const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var dialog = f.GetType().GetField("owner", any)?.GetValue(f) as FileDialog;
            if (dialog == null)
                return DialogResult.Cancel;
            typeof(FileDialog).GetField("fileNames", any).SetValue(dialog, files);
            typeof(FileDialog).GetField("disable_form_closed_event", any).SetValue(dialog, true);
            return DialogResult.OK;
        }

        public static string TextOf(Control c)
        {
            FieldInfo message = c.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string text = c.Text + (message != null ? "\n" + message.GetValue(c) : "");
            foreach (Control child in c.Controls)
                text += "\n" + TextOf(child);
            return text;
        }

        /// <summary>The host invokes the extension's command; the docked panel is returned.</summary>
        public static PrestoControl StartPanel(Vegas vegas)
        {
            TestMedia.InstallRegistryKey();
            CloseDialogs();
            var module = new PrestoCommandModule();
            module.InitializeModule(vegas);
            foreach (CustomCommand command in module.GetCustomCommands())
                command.DoInvoke();
            Application.DoEvents();
            return (PrestoControl)vegas.DockForm.Controls[0];
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static PrestoWizard Wizard(PrestoControl control) { return Field<PrestoWizard>(control, "m_wizard"); }

        /// <summary>Raises an event of the wizard through its delegate, as its button handler does.</summary>
        public static void Raise(object target, string name, EventArgs args)
        {
            var handler = Field<Delegate>(target, name);
            handler.DynamicInvoke(target, args);
        }
    }
}
