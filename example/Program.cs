using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sony.Vegas;

// The host's part, nothing more: create the host, load the extension's command module as the host
// does, invoke its command (which docks the panel), and run until the window closes.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        var vegas = new Vegas();
        if (args.Length > 0)
            vegas.OpenProject(Path.GetFullPath(args[0]));

        Assembly extension = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Presto.dll"));
        Type moduleType = extension.GetTypes().First(t => typeof(ICustomCommandModule).IsAssignableFrom(t) && !t.IsAbstract);
        var module = (ICustomCommandModule)Activator.CreateInstance(moduleType);
        module.InitializeModule(vegas);
        foreach (CustomCommand command in module.GetCustomCommands())
            command.DoInvoke();

        if (vegas.DockForm != null)
            Application.Run(vegas.DockForm);
    }
}
