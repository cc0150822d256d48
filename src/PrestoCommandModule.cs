using System;
using System.Collections;
using Sony.Vegas;

namespace Presto
{
    /// <summary>
    /// The extension's entry point: the host finds this module in the assembly, hands it the host
    /// object, and lists its one command, which docks the Presto panel.
    /// </summary>
    public class PrestoCommandModule : ICustomCommandModule
    {
        private Vegas m_vegas;
        private CustomCommand m_command = new CustomCommand(CommandCategory.View, "Presto");

        public void InitializeModule(Vegas vegas)
        {
            m_vegas = vegas;
        }

        public ICollection GetCustomCommands()
        {
            m_command.DisplayName = "Presto";
            m_command.Invoked += new EventHandler(OnInvoked);
            return new CustomCommand[] { m_command };
        }

        private void OnInvoked(object sender, EventArgs e)
        {
            m_vegas.LoadDockView(new PrestoControl(m_vegas));
        }
    }
}
